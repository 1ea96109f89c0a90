namespace SecurityAssessmentTool.IndicatorsStore
{
    /// <summary>
    /// A group of indicators. A store reports a category as selected when one of its indicators in it is.
    /// </summary>
    public class Category
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Weight { get; set; }
        public bool Selected { get; set; }

        internal Category Copy()
        {
            return (Category)MemberwiseClone();
        }
    }
}
