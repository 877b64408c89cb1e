/*
 * Builds the list of barrack squads to show, pairing each base barrack-squad definition with the
 * player's matching card if one is owned. BuildBarrackList keeps only level-0 definitions that
 * have a baseID and a friendlyID beginning with "barrackSquad", then looks for a profile card
 * whose FID begins with that baseID.
 */
using System.Collections.Generic;

[System.Serializable]
public class BarrackCardDefinition : CardDefinition {
    public int level;
    public string baseID;
    public int squadSlots;
    public int coolDownTime;
    public string[] goldSquareCosts;
    public int maximumRank;
    public string skill;
    public string skillDeltaUI;

    public static List<KeyValuePair<MetaCard, BarrackCardDefinition>> BuildBarrackList() {
        var barrackList = new List<KeyValuePair<MetaCard, BarrackCardDefinition>>();
        IEnumerable<BarrackCardDefinition> barrackDefinitions = CardDefinitionManager.Instance.CardDefinitions<BarrackCardDefinition>();
        // With no definitions the list is returned empty.
        if(barrackDefinitions != null) {
            var metaCards = ProfileManager.Instance.BarrackCards();
            foreach(BarrackCardDefinition card in barrackDefinitions) {
                BarrackCardDefinition def = card;
                if (def.level == 0 && !string.IsNullOrEmpty((def.baseID)) && def.friendlyID.StartsWith("barrackSquad")) {
                    // Prefix match: the first profile card whose FID begins with baseID is taken.
                    int cardIndex = CollectionExtensionMethods.FindIndex<MetaCard>(metaCards, 0, x => x.FID.StartsWith(def.baseID));
                    if(cardIndex >= 0) {
                        var ownedCard = metaCards[cardIndex];
                        // The pair carries the definition for the owned card's FID, which can
                        // differ from the level-0 one.
                        BarrackCardDefinition ownedDef = CardDefinitionManager.Instance.CardDefinition<BarrackCardDefinition>(ownedCard.FID);
                        barrackList.Add(new KeyValuePair<MetaCard, BarrackCardDefinition>(ownedCard, ownedDef));
                    } else {
                        // Unowned squads get a null card and the level-0 definition.
                        barrackList.Add(new KeyValuePair<MetaCard, BarrackCardDefinition>(null, def));
                    }
                }
            }
        }
        return barrackList;
    }
}
