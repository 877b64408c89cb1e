/// <summary>
/// The kind of each line of a server response, sent as its "CID" number. ServerDataManager
/// handles Finished, Error and Generic; ProfileManager.HandleMessages handles the rest.
/// </summary>
public enum MetaMessageResponseID
{
	ResponseFinished = 0,
	ResponseError = 1,					// "Str": the error text, "type:detail"
	ResponseGeneric = 2,				// handed to the request's own handler
	ResponseOpen = 3,					// "nonce"
	ResponseTime = 4,					// "Time"
	ResponseProfile = 5,				// "DataObject": Profile JSON
	ResponseCard = 6,					// "DataObject": MetaCard JSON
	ResponseCards = 7,					// "DataObject": MetaCard list JSON
	ResponseRemoveCard = 8,				// "DataObject": CardMessageInternalID JSON
	ResponseMessages = 9,				// "DataObject": MetaMessage list JSON
	ResponseCartelOverview = 10,		// "Cartels"
	ResponseCartel = 11,				// "CartelData"
	ResponseCartelMembers = 12,			// "Members"
	ResponseChatMessage = 13,			// "DataObject": MetaChatMessage list JSON
	ResponseTroops = 14,				// "DataObject": MetaTroops JSON
	ResponseBattleLog = 15,				// "DataObject": MetaBattleLog list JSON, or "null"
	ResponseMetaMissionStats = 16,		// "DataObject": MetaMissionStat JSON
	ResponseRawRewards = 17,			// "DataObject": MetaRawRewards JSON
	ResponseCommand = 18,				// "DataObject": command name
}
