/*
 * Shows a tutorial dialog either as a speech bubble over a speaker on the map or as the tutorial
 * window at a screen position. The step completes when the player presses next, or at once when
 * DoNotWait is set. Begin uses the bubble only for the OverHead position, when no other windows
 * are open and a speaker was found. In every other case it shows the tutorial window at the chosen
 * position or at TopLeft. Whichever object is shown is registered with GameCamera.Allow under this
 * step, and End removes it with Disallow.
 */
using Mimenia.SDK.GUI;

namespace Mimenia.SDK.Tutorial
{
    using JetBrains.Annotations;

    using UnityEngine;

    [System.Serializable, UsedImplicitly]
    public class TutorialStageDialog : TutorialAction
    {
        public const string Name = "Windows/Dialog";
        public const string Description = "Отображает диалоговое окно.";

        [Tooltip("Если задано, то кнопка Продолжить будет скрыта, туториал сразу перейдет к следующему шагу, и окно останется открытым")]
        public bool HideNextButton;

        [Tooltip("Не ждать пока пользователь нажмёт на кнопку - сразу переходить к следующему этапу. Кнопка остается только чтобы закрыть окно.")]
        public bool DoNotWait;

        [Tooltip("Закрывает окно на клик в любое место, а не только кнопку далее")]
        public bool CloseOnAnyClick;

        [Tooltip("Если истина - персонаж всегда будет отображаться в интерфейсе, даже если он есть на карте")]
        public bool ForceUISpeaker;

        [HideInInspector]
        public GameObject SpeakerObject;

        public StringLocale Text = new StringLocale(string.Empty);
        public string UIAnimation = string.Empty; 

        [Tooltip("Позиция окна диалога на экране")]
        public UITutorialInterface.TutorialPosition Position = UITutorialInterface.TutorialPosition.OverHead;

        protected override string Autoname() {
            return _StringLocale.IsAssigned(Text) ? "Dialog: " + Text.Tag : base.Autoname();
        }

        public override int GetCost()
        {
            // Costs 1 only when neither HideNextButton nor DoNotWait is set, that is, when the
            // next button is shown and its click is awaited.
            return (HideNextButton || DoNotWait) ? 0 : 1;
        }

        protected override void Begin()
        {
            // With ForceUISpeaker the speaker stays null, so the bubble branch below cannot run.
            // Otherwise BubbleDialog.GetTarget resolves it from the first tutorial target and
            // SpeakerObject.
            var speaker = ForceUISpeaker ? null : BubbleDialog.GetTarget(Owner.Targets.First(), SpeakerObject);
            var position = Position;

            // A forced UI speaker cannot use OverHead, so that position falls back to TopLeft.
            if (ForceUISpeaker && position == UITutorialInterface.TutorialPosition.OverHead)
            {
                position = UITutorialInterface.TutorialPosition.TopLeft;
            }

            if (position == UITutorialInterface.TutorialPosition.OverHead)
            {
                UITutorialInterface.Hide(true);

                // When other windows are open, the bubble is skipped and the tutorial window is
                // used at TopLeft.
                if (GUIManager.Instance.AnyWindowsOpened(true, true, true))
                {
                    position = UITutorialInterface.TutorialPosition.TopLeft;
                }
                else if (speaker != null)
                {
                    // OnNext is passed only when the step waits. With DoNotWait the bubble gets no
                    // callback, and the step completes right after the bubble is shown.
                    var bubble = BubbleDialog.Show(speaker, Root, Text, CloseOnAnyClick, !HideNextButton, DoNotWait ? null : new System.Action(OnNext));

                    GameCamera.Allow(this, GameCamera.Restrictions.None, null, new GameObject[] { bubble.gameObject });

                    if(DoNotWait)
                    {
                        Complete();
                    }

                    return;
                }
                else
                {
                    position = UITutorialInterface.TutorialPosition.TopLeft;
                }
            }

            // Clears any bubble on Root before the window version of the dialog is shown.
            BubbleDialog.Hide(Root);

            // The next button is shown unless HideNextButton is set. When no speaker was resolved,
            // the speaker falls back to SpeakerObject.
            UITutorialInterface.Show(Text, 
                DoNotWait ? null : new System.Action(OnNext), 
                position, 
                HideNextButton ? TriLogic.No : TriLogic.Yes,
                speaker ?? (Object) SpeakerObject, 
                CloseOnAnyClick, 
                UIAnimation);
            
            GameCamera.Allow(this, GameCamera.Restrictions.None, null, new GameObject[] { GUIManager.Instance.GetWindow<UITutorialInterface>().gameObject });

            if (DoNotWait)
            {
                Complete();
            }
        }

        void OnNext()
        {
            Complete();
        }

        protected override void End()
        {
            // Undoes the Allow made in Begin, for either the bubble or the window.
            GameCamera.Disallow(this);
        }
    }
}
