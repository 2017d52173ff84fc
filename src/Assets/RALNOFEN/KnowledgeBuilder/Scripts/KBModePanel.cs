/*
 * A panel that runs one task. BeginTask builds a KnowledgeBuilderController with this panel's
 * serialized view elements and the given stage info and cache. When the controller reports done,
 * FinishTask ends it and advances the battery stage.
 */
using RALNOFEN.Localization;
using RALNOFEN.UI.Panels;
using KnowledgeBuilder;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

namespace KnowledgeBuilder
{
	public class KBModePanel : ModePanel
	{
		KBStageInfo _baseStageInfo;

		[SerializeField]
		KnowledgeBuilderControllerViewElements viewElements;

		DownloadCache _downloadCache;

		KnowledgeBuilderController _controller;

		public void BeginTask(KBStageInfo baseStageInfo, DownloadCache downloadCache)
		{
			_baseStageInfo = baseStageInfo;
			_downloadCache = downloadCache;

			_controller = new KnowledgeBuilderController ();
			_controller.viewElements = viewElements;
			// The completion callback is set before Begin, so the controller has it from the
			// start.
			_controller.onDone = FinishTask;
			_controller.Begin (baseStageInfo, downloadCache);
		}

		void FinishTask ()
		{
			_controller.End ();
			BatteryManager.AdvanceBatteryStage ();
		}

		// Panel overrides
		public override void FocusAcquired()
		{
		}

		public override void FocusLost()
		{
		}

	}
}
