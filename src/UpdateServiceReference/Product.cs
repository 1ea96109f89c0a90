using System.Runtime.Serialization;

namespace UpdateServiceReference
{
    /// <summary>
    /// Possible products for update.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.2.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum Product
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PurpleKnight")]
        PurpleKnight = 0,

        [System.Runtime.Serialization.EnumMemberAttribute(Value = "DSP")]
        DSP = 1,

        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Adfr")]
        Adfr = 2,

    }

}
