/*
 * Drives a one-screen tutorial. Begin stores the completion callback, builds a view that reports
 * back to this object, and presents the configured elements. Pressing done calls DoneSelected,
 * which hides the view and then invokes the callback with this tutorial. Configure must come
 * before Begin because Present reads the config.
 */
using System;
using UnityEngine;

namespace KnowledgeBuilder
{
    public class KBTutorial : IKBTutorialViewDelegate
    {
        private KBTutorialConfig _config;
        private Action<KBTutorial> _tutorialDone;
        private KBTutorialView _view;

        public KBTutorial Configure(KBTutorialConfig config)
        {
            _config = config;
            return this;
        }

        public void Begin(Action<KBTutorial> tutorialDone)
        {
            _tutorialDone = tutorialDone;
            CreateView();
            Present();
        }

        private void Present()
        {
            _view?.Present(_config.viewElements);
        }

        private void Dismiss()
        {
            _view?.Dismiss();
        }

        private void CreateView()
        {
            _view = new KBTutorialView();
            _view.viewDelegate = this;
        }

        public void End()
        {
            Dismiss();
            _tutorialDone?.Invoke(this);
        }


        // IKBTutorialViewDelegate Interface

        public void DoneSelected()
        {
            End();
        }
    }

}
