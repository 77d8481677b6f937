namespace NodeV2.Converters
{
    /// <summary>
    /// true gives false and false gives true, both ways.
    /// </summary>
    public class InvertBooleanConverter : BooleanConverter<bool>
    {
        public InvertBooleanConverter() : base(false, true)
        { }
    }
}
