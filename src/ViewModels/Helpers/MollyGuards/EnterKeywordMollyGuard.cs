/*
 * Keyword challenge for the confirmation guard that warns a restore cannot be undone and requires
 * the user to type the keyword from the application settings.
 */
using System.Configuration;

namespace VelsaRen.BackupUtility.ViewModels.Helpers.MollyGuards
{
    internal class EnterKeywordMollyGuard : MollyGuard
    {
        #region Public methods

        public override string Instruction => "Restoring an older backup of the database will delete any data that " +
                                              "was added after the time of the last backup.\n" +
                                              "The restore action cannot be undone!";

        /// <summary>
        /// The keyword is shown inside single quotes, which is why the base Success also accepts
        /// the answer with the quotes included.
        /// </summary>
        public override string Question => "To continue, type in the space provided:  '" +
                                           ConfigurationManager.AppSettings["mollyGuardKeyword"] + "'";

        #endregion

        #region Protected methods
        protected override void generateQuestionAndAnswer()
        {
            // The answer is read from the same setting as the displayed Question, so the two stay
            // in step.
            this.correctAnswer = ConfigurationManager.AppSettings["mollyGuardKeyword"];
        }

        #endregion
    }
}
