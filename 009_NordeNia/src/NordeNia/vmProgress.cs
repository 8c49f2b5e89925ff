/*
 * Holds the state behind a progress dialog: two counter/maximum pairs, two text lines, and Cancel,
 * Report and Close actions, each with an optional enabling predicate. The owner sets the values
 * and actions directly. The markup methods pass lambdas to MAX, VALUE, TEXT, ENABLED and ACTION
 * that read these fields each time they run, so later changes are picked up. Close stays unset
 * until SetCloseHandler is called.
 */
using System;
using Dependency;
using CymeVia;
using NExtensions;

namespace NordeNia
{
    public class vmProgress: ViewModel
    {
        #region Действия (инициализация делегатов для кнопок Отменить, Отчет и Закрыть)

        public Action Cancel = null;
        public Action Report = null;
        private Action Close = null;

        /// <summary>
        /// The stored close action runs onClose and then resets the counters and texts, so a
        /// reopened dialog starts empty.
        /// </summary>
        public void SetCloseHandler(Action onClose)
        {
            Close = () =>
            {
                onClose();
                ClearProgress();
            };
        }

        #endregion

        #region Независимые свойства; используются в лямбда-выражениях

        public readonly I<int> Overall = 0.ToI<int>();
        public readonly I<int> OverallMax = 0.ToI<int>();
        public readonly I<int> Partial = 0.ToI<int>();
        public readonly I<int> PartialMax = 0.ToI<int>();

        public readonly I<string> PrimaryText = "".ToI<string>();
        public readonly I<string> SecondaryText = "".ToI<string>();        

        public readonly I<Func<bool>> CancelEnabled = new I<Func<bool>>();
        public readonly I<Func<bool>> ReportEnabled = new I<Func<bool>>();
        public readonly I<Func<bool>> CloseEnabled = new I<Func<bool>>();

        #endregion

        #region Методы VM

        /// <summary>
        /// A maximum of 0 is raised to 1 so the value can equal it; e.g. OverallMax 0 becomes 1 and
        /// Overall becomes 1, while OverallMax 40 gives Overall 40.
        /// </summary>
        public void CompleteProgress()
        {
            if (OverallMax.Value == 0) OverallMax.Value = 1;
            if (PartialMax.Value == 0) PartialMax.Value = 1;

            Overall.Value = OverallMax.Value;
            Partial.Value = PartialMax.Value;
        }

        /// <summary>
        /// The maxima are left unchanged; only the counters and texts are reset.
        /// </summary>
        public void ClearProgress()
        {
            Overall.Value = 0;
            Partial.Value = 0;

            PrimaryText.Value = string.Empty;
            SecondaryText.Value = string.Empty;
        }

        #endregion

        #region Разметка VM

        public void ProgressOverall()
        {
            MAX(() => OverallMax.Value);
            VALUE(() => Overall.Value);
        }

        public void ProgressPartial()
        {
            MAX(() => PartialMax.Value);
            VALUE(() => Partial.Value);
        }        

        private void ProgressPrimaryText()
        {
            TEXT(() => PrimaryText.Value);
        }

        private void ProgressSecondaryText()
        {
            TEXT(() => SecondaryText.Value);
        }        

        private void ProgressCancel()
        {
            // A null predicate means enabled; the action does nothing while Cancel is null. Report
            // and Close below follow the same pattern.
            ENABLED(() => CancelEnabled.Value == null || CancelEnabled.Value());
            ACTION(() =>{ if (Cancel != null) Cancel();});
        }

        private void ProgressReport()
        {
            ENABLED(() => ReportEnabled.Value == null || ReportEnabled.Value());
            ACTION(() => { if (Report != null) Report(); });
        }

        private void ProgressClose()
        {
            ENABLED(() => CloseEnabled.Value == null || CloseEnabled.Value());
            ACTION(() => { if (Close != null) Close(); });
        }

        #endregion
    }
}
