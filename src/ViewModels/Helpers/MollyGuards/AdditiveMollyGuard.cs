/*
 * Arithmetic challenge for the confirmation guard, where the user must type the sum of two small
 * random numbers to proceed.
 */
using System;

namespace VelsaRen.BackupUtility.ViewModels.Helpers.MollyGuards
{
    public class AdditiveMollyGuard : MollyGuard
    {
        #region Public properties

        public override string Instruction => "Please enter the correct answer to proceed:";

        #endregion

        #region Protected methods

        protected override void generateQuestionAndAnswer()
        {
            var rnd = new Random();
            // Random.Next's upper bound is exclusive, so each operand is 1 to 5 and the sum 2 to
            // 10, e.g. "3 + 4 = " with answer "7".
            var number1 = rnd.Next(1, 6);
            var number2 = rnd.Next(1, 6);
            var sum = number1 + number2;

            this.Question = $"{number1} + {number2} = ";
            this.correctAnswer = sum.ToString();
        }

        #endregion
    }
}
