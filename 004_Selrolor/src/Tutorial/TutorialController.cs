/*
 * Singleton that remembers which tutorial is active. SetCurrentTutorial stores the TutorialData,
 * and CurrentTutorialType reads its type, giving NONE when nothing is set.
 */
using UnityEngine;

namespace Tutorial
{
    public class TutorialController : Singleton<TutorialController>
    {
        public TutorialController() : base()
        {
        }

        #region Properties
        public TutorialType CurrentTutorialType
        {
            // Reads the type through StaticData, so a non-null tutorial must carry static data.
            get { return CurrentTutorialData != null ? CurrentTutorialData.StaticData.TutorialType : TutorialType.NONE; }
        }

        public TutorialData CurrentTutorialData
        {
            get;
            private set;
        }
        #endregion

        #region functions
        public void SetCurrentTutorial(TutorialData data)
        {
            // Passing null clears the active tutorial.
            CurrentTutorialData = data;
        }
        #endregion
    }
}
