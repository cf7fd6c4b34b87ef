/*
 * Reasons a research action can fail, due to lacking resources or gold.
 */
namespace ItemServiceClient
{
    public enum ResearchError
    {
        NotEnoughResources,
        NotEnoughGold
    }
}
