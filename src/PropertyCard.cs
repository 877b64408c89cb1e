/*
 * Declares empty property card definition and property card subclasses.
 */
using UnityEngine;

public class PropertyCardDefinition : CardDefinition
{
}

public class PropertyCard : MetaCard
{
}
