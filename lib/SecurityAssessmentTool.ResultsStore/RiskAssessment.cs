using System.Collections.Generic;
using System.Linq;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.ResultsStore
{
    /// <summary>
    /// Scores a store from its built-in indicators that passed or found an IOE; other outcomes do not count.
    /// A category's score is its passed indicators' weight as a percentage of the weight of those counted. The
    /// total is the average of the counted categories' scores, each weighted by its category's weight.
    /// </summary>
    public class RiskAssessment
    {
        internal int Assess(List<ResCategory> categories, out Grade totalGrade)
        {
            int weightedScores = 0;
            int totalWeight = 0;
            foreach (ResCategory category in categories)
            {
                List<ResIndicator> counted = category.Indicators.FindAll(i => !i.CustomIndicator && (i.IsPassed || i.IsFailed));
                int weight = counted.Sum(i => i.Weight);
                category.Score = weight > 0 ? 100 * counted.Where(i => i.IsPassed).Sum(i => i.Weight) / weight : 0;
                category.Grade = weight > 0 ? GetGrade(category.Score) : Grade.None;
                category.IncludeInCalculation = weight > 0 && category.Weight > 0;
                if (category.IncludeInCalculation)
                {
                    weightedScores += category.Score * category.Weight;
                    totalWeight += category.Weight;
                }
            }

            int score = totalWeight > 0 ? weightedScores / totalWeight : 0;
            totalGrade = totalWeight > 0 ? GetGrade(score) : Grade.None;
            return score;
        }

        private static Grade GetGrade(int score)
        {
            return score >= 90 ? Grade.A : score >= 80 ? Grade.B : score >= 70 ? Grade.C : score >= 60 ? Grade.D : Grade.F;
        }
    }
}
