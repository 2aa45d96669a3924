/*
 * Base for confirmation challenges that a user must answer before a risky action. Subclasses fill
 * in the question and the expected answer, and the bound view reads Success as the user types.
 */
namespace VelsaRen.BackupUtility.ViewModels.Helpers.MollyGuards
{
    public abstract class MollyGuard : ObservableObject
    {
        #region Protected members

        protected string correctAnswer;
        #endregion

        #region Public properties

        public virtual string Instruction { get; protected set; }

        /// <summary>
        /// Subclasses set correctAnswer here and may also set Question; it runs on each Initialise
        /// call.
        /// </summary>
        protected abstract void generateQuestionAndAnswer();

        private string question;
        public virtual string Question
        {
            get => question;
            set
            {
                if (question == value)
                {
                    return;
                }

                question = value;
                OnPropertyChanged(new[] {nameof(this.Question)});
            }
        }

        private string userAnswer;
        public string UserAnswer
        {
            get => userAnswer;
            set
            {
                if (userAnswer == value)
                {
                    return;
                }

                userAnswer = value;
                // Success depends on UserAnswer, so its change is raised together to refresh
                // anything bound to it.
                OnPropertyChanged(new[] {nameof(this.UserAnswer), nameof(this.Success)});
            }
        }

        /// <summary>
        /// Exact, case-sensitive match, also accepting the answer wrapped in single quotes, e.g.
        /// "7" or "'7'".
        /// </summary>
        public bool Success => this.UserAnswer == this.correctAnswer || this.UserAnswer == "'" + this.correctAnswer + "'";

        #endregion

        #region Public methods

        /// <summary>
        /// The question is regenerated first, then the previous answer is cleared, so every
        /// activation starts unanswered.
        /// </summary>
        public virtual void Initialise()
        {
            this.generateQuestionAndAnswer();

            this.UserAnswer = string.Empty;
        }
        #endregion

    }
}
