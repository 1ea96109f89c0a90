/*
 * Edition settings that show the attack window page and enable the ANSSI appendix, CSV multi-save
 * and the Excel workbook.
 */
namespace SecurityAssessmentTool.Common.Editions
{
    public class PostBreachEdition : Edition
    {
        public override bool ShowAttackWindow => true;
        public override bool IsGenerateANSSIAppendix => true;
        public override bool IsMultiSaveOptionAllowed => true;
        public override bool CreateExcelReport => true;
        public override string PartnerName => "Post-Breach Edition";
    }
}
