/*
 * Declares empty access card definition and access card subclasses.
 */
using UnityEngine;

public class AccessCardDefinition : CardDefinition
{
}

public class AccessCard : MetaCard
{
}
