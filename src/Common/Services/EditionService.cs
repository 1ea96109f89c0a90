/*
 * Turns the license's edition name into an Edition object, and later sends that edition's partner
 * name through the default messenger with the AddEditionToTitle action. Initialize should run
 * first, because SendEditionName does nothing until it has succeeded.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using SecurityAssessmentTool.Common.Editions;
using Solbetec;
using System;

namespace SecurityAssessmentTool.Common.Services
{
    public class EditionService : ServiceBase, IEditionService
    {
        private Edition _edition;
        public Edition Edition => _edition;
        public bool IsMultiSaveOptionAllowed { get; private set; }

        public void Initialize(string licenseEdition)
        {
            // Names must match exactly, case included. Any other value, null among them, is logged
            // and throws, leaving the previous edition in place.
            switch (licenseEdition)
            {
                case "Community":
                    Logger.TraceInfo("This is Community edition");
                    _edition = new CommunityEdition();
                    break;

                case "Post-Breach":
                    Logger.TraceInfo("This is Post-Breach edition");
                    _edition = new PostBreachEdition();
                    break;               

                default:
                    Logger.TraceError("Unsupported edition in license file");
                    throw new Exception("Unsupported edition");
            }
        }

        public void SendEditionName()
        {
            if (this.Edition != null)
            {
                Messenger.Default.Send(new Message() { Action = MessageAction.AddEditionToTitle, Args = this._edition.PartnerName });
            }

        }
    }
}
