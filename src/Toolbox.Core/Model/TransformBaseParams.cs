namespace Toolbox.Core.Model
{
    public class TransformBaseParams
    {
        // The stereotype of the connector that links a transformed item to its source.
        public string Stereotype { get; }

        public TransformBaseParams(string stereotype)
        {
            Stereotype = stereotype;
        }
    }
}
