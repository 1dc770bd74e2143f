/*
 * Turns a rock into a staged mining target: each MineStone call plays optional hit sound and
 * particles and swaps to the next mesh in stoneMeshes. The call after the last mesh plays the
 * destroy effects, asks an attached ResourceDropper to drop, and destroys the GameObject.
 * AcceptsToolType lets callers check the tool before mining.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(MeshFilter))]
public class Stone3DMeshChanger : MonoBehaviour
{
    [Header("Debug")]
    [FormerlySerializedAs("debugLogs")]
    public bool debugMiningLogs = true;


    [Header("Meshes")]
    public Mesh[] stoneMeshes;
    /// <summary>
    /// Index into stoneMeshes, starting at 0, so Start shows the first mesh. Example: with three
    /// meshes, the first two hits show meshes 1 and 2 and the third hit destroys the stone.
    /// </summary>
    private int currentStage = 0;
    private MeshFilter meshFilter;

    [Header("Tool Routing")]
    public ToolType requiredToolType = ToolType.None;

    [Header("Audio")]
    public AudioClip hitSound;
    public AudioClip destroySound;

    [Header("Particles")]
    public ParticleSystem hitParticles;
    public ParticleSystem destroyParticles;

    void Start()
    {
        meshFilter = GetComponent<MeshFilter>();
        if (stoneMeshes == null || stoneMeshes.Length < 3)
        {
            Debug.LogError("Assign at least 3 meshes!", this);
            return;
        }
        meshFilter.mesh = stoneMeshes[currentStage];
    }

    public bool AcceptsToolType(ToolType tool)
    {
        // Empty / unset stones accept anything (legacy behaviour).
        if (requiredToolType == ToolType.None) return true;
        return requiredToolType == tool;
    }

    public void MineStone()
    {
        Debug.Log("MineStone CALLED on: " + gameObject.name);

        // Звук удара
        if (hitSound != null)
            AudioSource.PlayClipAtPoint(hitSound, transform.position);

        // Частицы удара
        if (hitParticles != null)
        {
            ParticleSystem ps = Instantiate(hitParticles, transform.position, Quaternion.identity);
            ps.Play();
            // Destroying after the main duration removes the spawned copy once its effect ends.
            Destroy(ps.gameObject, ps.main.duration);
        }

        currentStage++;
        if (currentStage < stoneMeshes.Length)
        {
            meshFilter.mesh = stoneMeshes[currentStage];
        }
        else
        {
            // Звук разрушения
            if (destroySound != null)
                AudioSource.PlayClipAtPoint(destroySound, transform.position);

            // Частицы разрушения
            if (destroyParticles != null)
            {
                ParticleSystem ps = Instantiate(destroyParticles, transform.position, Quaternion.identity);
                ps.Play();
                Destroy(ps.gameObject, ps.main.duration);
            }

            // Spawn the actual resource pickup via ResourceDropper if attached.
            ResourceDropper dropper = GetComponent<ResourceDropper>();
            if (dropper != null)
            {
                // The dropper's own OnDestroy may call Drop again when the GameObject is destroyed
                // below; its dropped flag makes that second call spawn nothing.
                dropper.Drop();
            }

            Destroy(gameObject);
        }
    }
}
