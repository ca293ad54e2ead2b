/*
 * Declares one contract: implementers load their configuration from a store.
 */
namespace Tool
{
	public interface IConfigurationCollection
	{
		void LoadConfigFromStore();
	}
}
