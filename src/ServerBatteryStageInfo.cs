/*
 * Fetches a sub-battery for this stage from a study server, in a callback form and an async form.
 * Each posts the given log data as JSON to the battery endpoint for a task type and treats a null
 * response, an error or an empty body as failure. Otherwise it builds a BatteryInfo in the user
 * folder and stores it, its name and the log data in the public fields. Both write the server's
 * JSON to ServerLogData.json, under different folders and conditions. Validation requires a trial
 * limit that is 5 more than a multiple of 3.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.Web.Utility;
using LightJson;
using System;
using RALNOFEN.Web;

namespace Stimuli
{
    [PropertyChoiceTitle("ServerBattery", "", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("When this battery stage would run, execute another battery based on a battery given by the server.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "ServerBattery")]
    [StringFieldDisplay("ServerStudyName", "Study Name", "")]
    [IntFieldDisplay("ServerStudyTrialLimit", "Study Trial Limit", 60, 10, 80)]
    public class ServerBatteryStageInfo : GeneralBatteryStageInfo
    {
        [RALNOFEN.Parameters.DisplayInputField("ServerStudyName")]
        public string StudyName { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("ServerStudyTrialLimit")]
        public int StudyTrialLimit { get; set; }
        /// <summary>
        /// These three fields are overwritten by each successful fetch and left unchanged on
        /// failure.
        /// </summary>
        public string serverBatteryName;

        public BatteryInfo CurrentServerBattery;
        public LightJson.JsonObject CurrentServerLogDataJson;

        public override string DisplayStageTypeText => "ServerSubBattery";
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        public void GetServerBattery(string taskType, LightJson.JsonObject logData, Action<BatteryInfo> callback)
        {
             Rest.PostRequest("https://studyserver.example/api/Battery/ServerBatteryStage/" + taskType, AWSServer.EC2Headers(), logData.ToString(false), (resp) => 
             {            
                // Each of the three failure paths logs an error and calls back with null before
                // returning.
                if (resp == null)
                {
                    UnityEngine.Debug.LogError("Request for server battery was cancelled by cancellation token.");
                    callback?.Invoke(null);
                    return;
                }

                if (resp.HasError)
                {
                    UnityEngine.Debug.LogError("Unable to retrieve server battery from server: " + resp.Error + ".");
                    callback?.Invoke(null);
                    return;
                }

                if (resp.DownloadBytes.Length == 0)
                {
                    UnityEngine.Debug.LogError("Server response was successful, but no content was returned.");
                    callback?.Invoke(null);
                    return;
                }

                var json = (JsonObject)resp.DownloadAsJsonValue;
                var batteryInfo = new BatteryInfo(json, Serialization.BatteryFolder.User);

                   serverBatteryName = batteryInfo.Name;
                   CurrentServerBattery = batteryInfo;
                   CurrentServerLogDataJson = logData;

					// The file receives the server's JSON response, not logData, and goes to
					// Modules/ServerLogData.json whenever log data was given.
					if (CurrentServerLogDataJson != null)
					{
						var path = System.IO.Path.Combine(RALNOFEN.IO.DataManagement.PathForDataSubDirectory(new string[] { "Modules" }), "ServerLogData.json");
						System.IO.File.WriteAllText(path, json.ToString(false));
					}
				   

                callback?.Invoke(batteryInfo);
                return;
            });
        }

		public async System.Threading.Tasks.Task<BatteryInfo> GetServerBatteryAsync(string taskType, LightJson.JsonObject logData)
		{
            UnityEngine.Debug.Log("Calling for server battery");
              try
              {
                var result = await Rest.PostRequestAsync("https://studyserver.example/api/Battery/ServerBatteryStage/" + taskType, AWSServer.EC2Headers(), logData.ToString(false));

                if (result == null)
                {
                    UnityEngine.Debug.LogError("Request for server battery was cancelled by cancellation token.");
                    return null;
                }

                if (result.HasError)
                {
                    UnityEngine.Debug.LogError("Unable to retrieve server battery from server: " + result.Error + ". Detailed Error: " + result.DetailedErrorMessage);
                    return null;
                }

                if (result.DownloadBytes.Length == 0)
                {
                    UnityEngine.Debug.LogError("Server response was successful, but no content was returned.");
                    return null;
                }
                // Its result is not used, so the response is accepted either way.
                CurrentValuesValid();
                var json = (JsonObject)result.DownloadAsJsonValue;
                var batteryInfo = new BatteryInfo(json, Serialization.BatteryFolder.User);
    
                serverBatteryName = batteryInfo.Name;
                CurrentServerBattery = batteryInfo;
				CurrentServerLogDataJson = logData;
				{
                    // Writes only while LogManager.serverBatteryEnded is set, and clears the flag
                    // first, so each setting of the flag yields one write to
                    // Logs/Converted/ServerLogData.json.
                    if (CurrentServerLogDataJson != null && LogManager.serverBatteryEnded)
                    {
                        LogManager.serverBatteryEnded = false;
						var dirPath = System.IO.Path.Combine(RALNOFEN.IO.DataManagement.PathForDataSubDirectory(new string[] {System.IO.Path.Combine("Logs", "Converted")}));
						var path = System.IO.Path.Combine(dirPath, "ServerLogData.json");
						System.IO.File.WriteAllText(path, json.ToString(false));
					}
				}
           
				return batteryInfo;
              }
            catch (Exception e)
            {
                // Any exception, including a failed JsonObject cast or file write, is logged with
                // its stack trace and turned into a null result.
                UnityEngine.Debug.LogError(e.Message + "\n" + e.StackTrace);

                return null;
            }  
        }

		public override bool CurrentValuesValid()
		{
            // Accepts limits 5 more than a multiple of 3: 62 gives 57 % 3 = 0 and passes, while 61
            // gives 56 % 3 = 2 and fails. Within the field's 10 to 80 range, the valid values are
            // 11, 14 and so on up to 80.
            if ((StudyTrialLimit - 5) % 3 != 0)
            {
                return false;
            }
			
			return base.CurrentValuesValid();
		}

	}
}
