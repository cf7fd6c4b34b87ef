using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
    public class QuestCategoryTable : StaticDataObjectTable<QuestCategory>
    {
    }
}
