/*
 * Captcha dialog screen: OnResponseChanged records whether the latest response is correct,
 * Continue closes with a true result only in that case, and Cancel closes with false; a
 * NotSupportedException from TryClose is swallowed in both.
 */
using System;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class CaptchaViewModel : Screen
    {
        public CaptchaViewModel()
        {}

        public void OnResponseChanged(object sender, bool isResponseCorrect)
        {
            IsResponseCorrect = isResponseCorrect;
        }

        public bool IsResponseCorrect { get; private set; }

        #region Cancel Command
        public void Cancel()
        {
            try
            {
                TryClose(false);
            }
            catch (NotSupportedException)
            { }
            
        }
        #endregion

        #region Continue Command
        public void Continue()
        {
            try
            {
                if (IsResponseCorrect)
                    TryClose(true);
            }
            catch (NotSupportedException)
            { }
        }

        #endregion
    }
}
