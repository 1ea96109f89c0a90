/*
 * Holds the attack window's day limits, read once from settings and kept within range, and the
 * start and end dates chosen later. Initialize must run before the getters, since until then both
 * limits read zero. The dates stay null until their Update methods are called.
 */
using DevExpress.Mvvm.UI;
using SecurityAssessmentTool.ConfigManager;
using Solbetec;
using System;

namespace SecurityAssessmentTool.Common.Services
{
    public class AttackWindowService : ServiceBase, IAttackWindowService
    {
        private DateTime? startDate;
        private DateTime? endDate;
        private int defaultNumOfDays;
        private int maxNumOfDays;

        public void Initialize(ISettings settings)
        {
           this.defaultNumOfDays = settings.AttackWindowDefaultNumOfDays;
           this.maxNumOfDays = settings.AttackWindowMaxNumOfDays;
            
            // Negative settings become zero, and the maximum is also capped at 18250 below.
            if (this.defaultNumOfDays < 0)
            {
                this.defaultNumOfDays = 0;
            }

            if (this.maxNumOfDays < 0)
            {
                this.maxNumOfDays = 0;
            } else if (this.maxNumOfDays > 18250)
            {
                this.maxNumOfDays = 18250;
            }

            // The maximum is raised to the default last, so it can never be below it: a default of
            // 30 and a max of 10 give a max of 30. This runs after the cap, so a default above
            // 18250 lifts the maximum above it too.
            if(this.maxNumOfDays < this.defaultNumOfDays)
            {
                this.maxNumOfDays = this.defaultNumOfDays;
            }

            Logger.TraceInfo(string.Format("Attack window default number of Days: {0}", this.defaultNumOfDays));
            Logger.TraceInfo(string.Format("Attack window max number of Days: {0}", this.maxNumOfDays));
        }

        public DateTime? GetStartDate()
        {
            return this.startDate;
        }

        public DateTime? GetEndDate()
        {
            return this.endDate;
        }

        public int GetDefaultNumOfDays()
        {
            return this.defaultNumOfDays;
        }

        public int GetMaxNumOfDays()
        {
            return this.maxNumOfDays;
        }

        public void UpdateStartDate(DateTime date)
        {
            this.startDate = date;
        }

        public void UpdateEndDate(DateTime date)
        {
            this.endDate = date;
        }
    }
}
