/*
 * Declares one parameterless, void hook that implementers use to set configuration.
 */
namespace Talnetec.Glue
{
    public interface IConfigurationProvider
    {
        void SetConfiguration();
    }
}
