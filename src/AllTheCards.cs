/*
 * Groups the card definition lists, one public list for each card kind, with no behaviour of its
 * own. Every list starts null, because the class has no constructor or field initializers.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllTheCards {
	public List<HeroCardDefinition>				heroCardDefinitions;

	public List<SquadCardDefinition>			squadCardDefinitions;
	
	public List<CommodityCardDefinition>		commodityCardDefinitions;
	public List<BuildingCardDefinition>			buildingCardDefinitions;

	public List<PlacementCardDefinition>		placementCardDefinitions;

	public List<IslandCardDefinition>			islandCardDefinitions;

	public List<CollectionCardDefinition>		collectionCardDefinitions;

	public List<MiscCardDefinition>				miscCardDefinitions;

	public List<AttributeCardDefinition>		attributeCardDefinitions;

	public List<BarrackCardDefinition>			barrackCardDefinitions;
}
