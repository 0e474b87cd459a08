/*
 * Connects two volume sliders and a username field to audio settings and a remote profile update.
 * Start copies the AudioManager's music and effects volumes into sliders 0 and 1. SetAudioVolume
 * pushes a slider's value back to the AudioManager and stores it in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OptionsController : MonoBehaviour
{
    public Slider[] volumeSliders;
    public AudioManager audioManager;
    public TMP_InputField moodleUsernameInput;

    void Start()
    {
        // Slider indices are fixed: 0 is music and 1 is sound effects. With fewer than two
        // sliders, neither is initialized.
        if(volumeSliders.Length >= 2)
        {
            if(volumeSliders[0] != null)
            {
                volumeSliders[0].value = audioManager.GetVolume(AudioManager.AudioChannel.Music);
            }

            if (volumeSliders[1] != null)
            {
                volumeSliders[1].value = audioManager.GetVolume(AudioManager.AudioChannel.SoundEffects);
            }
        }
    }

    //set the volume to the chosen input
    public void SetAudioVolume(int source)
    {
        // Any source other than 0 or 1 is ignored.
        if(source == 0)
        {
            audioManager.SetVolume(volumeSliders[source].value, AudioManager.AudioChannel.Music);
            PlayerPrefs.SetFloat("MusicVolume", volumeSliders[source].value);
        }
        else if(source == 1)
        {
            audioManager.SetVolume(volumeSliders[source].value, AudioManager.AudioChannel.SoundEffects);
            PlayerPrefs.SetFloat("SoundEffectsVolume", volumeSliders[source].value);
        }
    }

    public void UpdateMoodleUsername()
    {
        string inputUsername = moodleUsernameInput.text;

        // Empty text sends nothing, while any non-empty text, even only spaces, is sent.
        if(inputUsername.Length > 0)
        {
            PlayfabCloudScriptAPI.UpdatePlayerMoodleData(inputUsername);
        }
    }
}
