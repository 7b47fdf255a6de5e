/*
 * Plays one-shot sound effects through an AudioSource; callers such as GameManager pass in one of
 * the public clips.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class SoundManager : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;

    private AudioClip BGMTitle;
    private AudioClip BGMBattle;

    public AudioClip DrawCard;
    public AudioClip FieldCreate;
    public AudioClip Click;
    public AudioClip Battle;
    public AudioClip TrunChange;

    void Start()
    {
        // Replaces the serialized reference with the AudioSource on this same object.
        audioSource = GetComponent<AudioSource>();
    }

    public void SoundEffect(AudioClip sound)
    {
        audioSource.PlayOneShot(sound);
    }
}
