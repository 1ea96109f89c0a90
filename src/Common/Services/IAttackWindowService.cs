/*
 * Contract for a date range whose start and end may each be absent, initialized from ISettings,
 * with a default and a maximum day count.
 */
using System;
using SecurityAssessmentTool.ConfigManager;

namespace SecurityAssessmentTool.Common.Services
{
    public interface IAttackWindowService
    {
        void Initialize(ISettings settings);

        DateTime? GetStartDate();

        DateTime? GetEndDate();

        int GetDefaultNumOfDays();

        int GetMaxNumOfDays();

        void UpdateStartDate(DateTime date);

        void UpdateEndDate(DateTime date);
    }
}
