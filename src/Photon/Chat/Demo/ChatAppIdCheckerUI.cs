/*
 * Runs in both edit and play mode. Each frame it puts a red warning in Description when
 * PhotonServerSettings has no Chat AppId, and clears the text otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

namespace Photon.Chat.Demo
{

    [ExecuteInEditMode]
    public class ChatAppIdCheckerUI : MonoBehaviour
    {
        public Text Description;

        public bool WizardOpenedOnce;

        public void Update()
        {
            string descriptionText = string.Empty;
            if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat))
            {
                descriptionText = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
            }

            this.Description.text = descriptionText;
        }
    }
}
