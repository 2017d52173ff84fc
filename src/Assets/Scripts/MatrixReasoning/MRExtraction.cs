/*
 * Unpacks the bundled matrix image archive into the Modules data directory when the stored version
 * is older than MRVersion or the extracted files look absent. PrepareRun decides whether to run;
 * if so, it copies the archive bytes, resolves the output path and deletes old extracted folders.
 * ExecuteTask then decompresses on a worker thread. FinishedRunning records the version only after
 * success, so a failed run is retried next time.
 */
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using RALNOFEN.MonoUtility;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Cognitive.MatrixReasoning
{
    public class MRExtraction : AsyncInitTask
    {
        private const string ModulesDirectory = "Modules";
        private const string MRVersionKey = "MRVersion";
        private const int MRVersion = 6; // Update this every time MRImages.zip is updated.

        [SerializeField]
        private TextAsset mrImageZip;

        private byte[] rawData;
        private string outputPath;

        protected override bool PrepareRun()
        {
            if (PlayerData.GlobalData.GetInt(MRVersionKey, 0) < MRVersion  // Version is updated
                || !DataManagement.DataDirectoryExists(ModulesDirectory)    // Doesn't exist
                || !File.Exists(DataManagement.PathForDataFile(Path.Combine(ModulesDirectory, "MatrixReasoning"), "A.001.png", true)))       // Is incomplete
            {
                // Bytes and path are captured here so the background task reads only these fields,
                // not the TextAsset.
                rawData = (byte[])mrImageZip.bytes.Clone();
                outputPath = DataManagement.PathForDataDirectory(ModulesDirectory, forceCreate: true);

                // If needed, cleanup old files.
                if (DataManagement.DataDirectoryExists(Path.Combine(ModulesDirectory, "MatrixReasoning")))
                {
                    Directory.Delete(DataManagement.PathForDataDirectory(Path.Combine(ModulesDirectory, "MatrixReasoning"), forceCreate: true), true);
                }
                if (DataManagement.DataDirectoryExists(Path.Combine(ModulesDirectory, "MRTutorial")))
                {
                    Directory.Delete(DataManagement.PathForDataDirectory(Path.Combine(ModulesDirectory, "MRTutorial"), forceCreate: true), true);
                }

                return true;
            }

            return false;
        }

        protected override void FinishedRunning(bool runSuccessful)
        {
            if (runSuccessful)
                PlayerData.GlobalData.SetInt(MRVersionKey, MRVersion);
        }

        protected override Task<bool> ExecuteTask()
        {
            return Task.Run(() => Zip.DecompressMemory(rawData, outputPath));
        }
    }
}
