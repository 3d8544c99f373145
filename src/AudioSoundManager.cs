using UnityEngine;
using UnityEngine.SceneManagement;
using MoreMountains.TopDownEngine;

/**
 * Clase que controla el cambio de audio entre interior y exterior cuando el jugador entra por los teleporters
 */
public class AudioSoundManager : MonoBehaviour
{
    [SerializeField] AudioClip[] audioClips; // Clips de audio del objeto
    [SerializeField] Teleporter[] teleporters; // Teleporters activos de la escena

    private AudioSource audioSource; // Fuente de audio

    // Start is called before the first frame update
    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    private void Update()
    {
        ChangeAudioInteriors();
    }

    /*
     * Comprueba si el teleporter esta activo y reproduce el audio correspondiente
     */
    public void ChangeAudioInteriors()
    {
        int teleporterActivo = -1;

        // The first active teleporter wins, so a lower index takes priority.
        for(int i = 0; i < teleporters.Length; i++)
        {
            if(teleporters[i].isActive)
            {
                teleporterActivo = i;
                break;
            }
        }

        // Only teleporters 0 and 1 have clips; no active teleporter (-1) or a higher index keeps
        // the current clip.
        switch(teleporterActivo)
        {
            case 0:
                audioSource.clip = audioClips[0];
                break;
            case 1:
                audioSource.clip = audioClips[1];
                break;
            default:
                break;
        }

        // This runs every frame, so a stopped or finished clip restarts on the next frame.
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }
    }
}
