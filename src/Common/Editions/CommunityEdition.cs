/*
 * Edition settings that hide the attack window page, and enable the ANSSI appendix, CSV multi-save
 * and the Excel workbook.
 */
namespace SecurityAssessmentTool.Common.Editions
{
    public class CommunityEdition : Edition
    {
        public override bool ShowAttackWindow => false;
        public override bool IsGenerateANSSIAppendix => true;
        public override bool IsMultiSaveOptionAllowed => true;
        public override bool CreateExcelReport => true;
        public override string PartnerName => "Community Edition";
    }
}
