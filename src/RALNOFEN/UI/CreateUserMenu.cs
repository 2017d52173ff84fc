using System;
using LightJson;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Web;
using RALNOFEN.Web.Utility;

namespace RALNOFEN.UI
{
    /// <summary>Creating a user.</summary>
    public static class CreateUserMenu
    {
        /// <summary>
        /// Asks for a new user's name and registers it with the study server (POST api/User/GAME, body { "userName" });
        /// <paramref name="callback"/> gets the name and the server's reply (the study's bucket, uploadDirectory,
        /// loggingName, serverCode, condition and protocol). The status panel shows meanwhile; it hides when the
        /// registration fails or the callback returns false.
        /// </summary>
        public static void OnlineOnly(StatusPanel statusPanel, string gameName, Func<string, JsonObject, bool> callback)
        {
            ModalDialog.ShowInputModal(ModalDialog.Mode.OkCancel, "Create User", "Enter the new user's name.", (response, name) =>
            {
                if (response != ModalDialog.Response.Yes || string.IsNullOrWhiteSpace(name))
                {
                    return;
                }

                name = name.Trim();
                statusPanel.gameObject.SetActive(true);
                statusPanel.Title = "Creating User";
                statusPanel.Status = "Registering " + name + " with the study server";
                string url = $"{AWSServer.StudyServerAddress}/api/User/{Uri.EscapeDataString(gameName)}";
                string body = new JsonObject { ["userName"] = name }.ToString();
                Rest.PostRequest(url, AWSServer.EC2Headers(), body, reply =>
                {
                    JsonObject serverData = reply.HasError ? null : reply.DownloadAsJsonValue.AsJsonObject;
                    if (serverData == null)
                    {
                        statusPanel.gameObject.SetActive(false);
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "User Creation Error",
                            "The study server could not register " + name + ".\n\n" + reply.DetailedErrorMessage);
                        return;
                    }
                    if (!callback(name, serverData))
                    {
                        statusPanel.gameObject.SetActive(false);
                    }
                });
            });
        }
    }
}
