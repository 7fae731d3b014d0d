/*
 * Sets up the results screen shown after an activity attempt. Configure first sets the title and
 * the PassedJustNow flag through SetTitleForPassed, then calls exactly one virtual hook chosen by
 * pass state, by student versus non-student and by student book. Non-student viewers take the same
 * hooks as students outside the student book, and the student-book hooks fall back to the teacher
 * hooks by default. Subclasses override the hooks to fill in score text, points, medals or
 * game-over panels, and may overwrite the title already set.
 */
using TORLAVAN.Model.Services;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Student.View;
using TORLAVAN.Model.Data;
using TORLAVAN.RCF;
using DG.Tweening;
using UnityEngine;

namespace TORLAVAN.RCF
{
    public abstract class ActivityResultModule
    {
        protected readonly MonoBehaviour CoroutineContext;

        protected readonly IResultUI Ui;

        public readonly ActivityResultVO Data;


        /// <summary>
        /// True when this attempt's progress changes moved the activity set into the passed state;
        /// it is computed at the start of Configure, so it holds false until Configure has run.
        /// </summary>
        protected bool PassedJustNow;

        public ActivityResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
        {
            CoroutineContext = coroutineContext;
            Data = data;
            Ui = ui;
        }

        /// <summary>
        /// The four pass/isStudent checks exclude each other, so one branch runs per call; for
        /// example pass true with isStudent false takes ConfigureForStudentPassed, the same hook as
        /// a student outside the student book.
        /// </summary>
        public void Configure(bool isStudent, bool isStudentBook, bool skipped)
        {
            bool pass = Data.Passed;

            SetTitleForPassed(pass, skipped, isStudent, isStudentBook);

            if(pass && isStudent)
            {
                if(isStudentBook)
                {
                    ConfigureForStudentBookPassed(Data);
                }
                else
                {
                    ConfigureForStudentPassed(Data);
                }
                
            }

            if(pass && !isStudent)
            {
                ConfigureForStudentPassed(Data);
            }

            if(!pass && isStudent)
            {
                if(isStudentBook)
                {
                    ConfigureForStudentBookFailed(Data, skipped);
                }
                else
                {
                    ConfigureForStudentFailed(Data, skipped);
                }
            }

            if(!pass && !isStudent)
            {
                ConfigureForStudentFailed(Data, skipped);
            }
        }

        private void SetTitleForPassed(bool passed, bool skipped, bool isStudent, bool isStudentBook)
        {
            PassedJustNow = Data.ProgressChanges.PassedDelta == PassedState.Passed;

            //Always set ContinueEnabled for skipped state
            if(!StudentProgressProxy.instance.IsActivityPassed(Data.ActivitySet, false) && !skipped)
            {
                // Continue stays enabled when the attempt was skipped or the set already counts as
                // passed; this method only ever disables it.
                Ui.DisableContinue();
            }

            if(!passed)
            {
                if(skipped)
                {
                    Ui.Title.text = LocalisationController.instance.GetString("resultsTitleSkipped");
                }
                else
                {
                    Ui.Title.text = LocalisationController.instance.GetString("resultsTitleTryAgain");
                }
            }
            else
            {
                // Open-gradable sets get the sent title and message in both branches; for other
                // sets only a student outside the student book who passed for the first time sees
                // the activity title, and everyone else sees the pass title.
                if(PassedJustNow && isStudent && !isStudentBook)
                {
                    if(Data.ActivitySet.gradableType == ActivityVO.GradableType.OpenGradable)
                    {
                        Ui.Title.text = LocalisationController.instance.GetString("resultActivitySent");
                        Ui.OGMessage.text = LocalisationController.instance.GetString("resultActivitySentMsg");
                    }
                    else
                    {
                        Ui.Title.text = LocalisationController.instance.GetString("resultsTitleActivity");
                    }
                }
                else
                {
                    if(Data.ActivitySet.gradableType == ActivityVO.GradableType.OpenGradable)
                    {
                        Ui.Title.text = LocalisationController.instance.GetString("resultActivitySent");
                        Ui.OGMessage.text = LocalisationController.instance.GetString("resultActivitySentMsg");
                    }
                    else
                    {
                        Ui.Title.text = LocalisationController.instance.GetString("resultsTitlePass");
                    }
                }
            }
        }

        /// <summary>
        /// Student-book hooks delegate to the teacher hooks by default, so a subclass that
        /// overrides only the teacher hooks also covers the student book.
        /// </summary>
        protected virtual void ConfigureForStudentBookPassed(ActivityResultVO data)
        {
            ConfigureForTeacherPassed(data);
        }

        protected virtual void ConfigureForStudentPassed(ActivityResultVO data)
        {
            
        }

        protected virtual void ConfigureForTeacherPassed(ActivityResultVO data)
        {
            
        }

        protected virtual void ConfigureForStudentBookFailed(ActivityResultVO data, bool skipped)
        {
            ConfigureForTeacherFailed(data, skipped);
        }

        protected virtual void ConfigureForStudentFailed(ActivityResultVO data, bool skipped)
        {
            
        }

        protected virtual void ConfigureForTeacherFailed(ActivityResultVO data, bool skipped)
        {
            
        }
    }
}
