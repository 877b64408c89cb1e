/*
 * Keeps, for each building type, the building IDs that the HQ unlocked at its current level, so
 * the UI can mark new buildings. Refresh rebuilds the whole map from the profile's HQ. The query
 * methods only read the map, and the reset methods remove entries as the player views them. The
 * definition-based overloads first reduce any definition to its level-zero definition's
 * friendlyID, so every level of a building looks up the same ID.
 */
using System.Collections.Generic;

public class UIBuildNotificationManager: MonoSingletonAuto<UIBuildNotificationManager> {
  /// <summary>
  /// Maps a definition's buildingType to IDs taken from the HQ's unlock dictionary keys. Resetting
  /// single buildings can leave empty lists behind, so the queries test Count rather than key
  /// presence.
  /// </summary>
  Dictionary<string, List<string>> notifications = new Dictionary<string, List<string>>();

  public void Refresh() {
    // Clearing first also discards earlier resets, so a notification the player dismissed comes
    // back on the next Refresh while the HQ stays at the same level.
    notifications.Clear();
    BuildingCardDefinition hq = MonoSingletonAuto<ProfileManager>.Instance.GetHQ();
    // With no HQ the map stays empty and every query returns false.
    if (hq != null) {
      Dictionary<string, string> unlocks = hq.GetDefinitionsUnlockedAtLevel(hq.level);
      foreach (KeyValuePair<string, string> kv in unlocks) {
        BuildingCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(kv.Key);
        // Unlock keys with no building definition are skipped.
        if (definition != null) {
          string buildingType = definition.buildingType;
          if (!notifications.ContainsKey(buildingType)) {
            notifications.Add(buildingType, new List<string>());
          }
          notifications[buildingType].AddUnique(kv.Key);
        }
      }
    }
  }

  public bool HasNotification() {
    foreach (KeyValuePair<string, List<string>> kv in notifications) {
      if (kv.Value.Count > 0)
        return true;
    }
    return false;
  }

  public bool HasNotificationForBuildingType(string buildingType) {
    List<string> buildings = null;
    if (notifications.TryGetValue(buildingType, out buildings)) {
      if (buildings.Count > 0)
        return true;
    }
    return false;
  }

  public bool HasNotificationForBuilding(string building) {
    foreach (KeyValuePair<string, List<string>> kv in notifications) {
      if (kv.Value.Contains(building))
        return true;
    }
    return false;
  }

  public bool HasNotificationForBuildingDefinition(BuildingCardDefinition definition) {
    if (definition != null) {
      definition = definition.LevelZeroDefinition();
      if (definition != null) {
        return HasNotificationForBuilding(definition.friendlyID);
      }
    }
    return false;
  }
  
  public void ResetNotificationForBuildingType(string buildingType) {
    notifications.Remove(buildingType);
  }

  /// <summary>
  /// Scans every type's list because the caller gives no type; lists emptied this way stay in the
  /// map.
  /// </summary>
  public void ResetNotificationForBuilding(string building) {
    foreach (KeyValuePair<string, List<string>> kv in notifications) {
      kv.Value.Remove(building);  // Designed to not fail if building is unknown
    }
  }

  public void ResetNotificationForBuildingDefinition(BuildingCardDefinition definition) {
    if (definition != null) {
      definition = definition.LevelZeroDefinition();
      if (definition != null) {
        ResetNotificationForBuilding(definition.friendlyID);
      }
    }
  }
}
