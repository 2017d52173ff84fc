using System;
using System.Threading.Tasks;
using UnityEngine;

namespace RALNOFEN.IO
{
    /// <summary>
    /// A scene component that does a piece of setup off the main thread when it starts:
    /// PrepareRun (main thread) decides whether work is needed, ExecuteTask does it,
    /// and FinishedRunning (main thread) gets whether it succeeded.
    /// </summary>
    public abstract class AsyncInitTask : MonoBehaviour
    {
        protected abstract bool PrepareRun();

        protected abstract Task<bool> ExecuteTask();

        protected abstract void FinishedRunning(bool runSuccessful);

        private async void Start()
        {
            if (!PrepareRun())
            {
                return;
            }

            bool success;
            try
            {
                success = await ExecuteTask();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                success = false;
            }
            FinishedRunning(success);
        }
    }
}
