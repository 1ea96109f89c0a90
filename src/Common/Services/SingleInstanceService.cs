/*
 * Reports whether this is the only running copy of the application by creating a RunningInstance
 * for a fixed GUID with a 1000 ms timeout. If creation throws, it sets ErrorHeader and
 * ErrorMessage and returns false.
 */
using DevExpress.Mvvm.UI;
using Solbetec.Helpers;
using System;

namespace SecurityAssessmentTool.Common.Services
{
    public class SingleInstanceService : ServiceBase, ISingleInstanceService
    {
        private RunningInstance runningInstance;
        private readonly int timeoutInMs = 1000;

        private readonly Guid appIdentificator = Guid.Parse("24B2946F-8932-48EB-9C0C-848DB09E899A");

        public string ErrorMessage { get; set; }
        public string ErrorHeader { get; set; }

        public bool IsSingleRunningInstance()
        {
            try
            {
                InitRunningInstance();
            }
            catch (Exception e)
            {
                ErrorHeader = "Error";
                // A timeout gets the resource message, and any other failure shows the exception's
                // own text.
                if (e is TimeoutException)
                {
                    ErrorMessage = Resources.UserMessages.SingleInstanceErrorMessage;
                }
                else
                {
                    ErrorMessage = e.Message;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Virtual, so a subclass can replace how the instance check is created.
        /// </summary>
        protected virtual void InitRunningInstance()
        {
            runningInstance = new RunningInstance(timeoutInMs, appIdentificator);
        }
    }
}
