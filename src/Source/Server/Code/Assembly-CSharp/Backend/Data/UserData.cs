/*
 * Holds per-user game state and preferences kept in User.userData. The three toggles default to
 * on, and each new instance starts with Constants.DefaultRabbit() equipped.
 */
using Newtonsoft.Json;
using BravoNo;
using System;
using UnityEngine;

[Serializable]
public class UserData
{
    public string playFabId;
    public int goldRemaining;
    public string startingCampaignLevelId;
    public bool hasSeenBuilderTutorial;

    public Inventory inventory;

    public bool bloodEnabled = true;
    public bool spectateEnabled = true;
    public bool emailNotificationsEnabled = true;

    public LightRabbit equippedRabbit = Constants.DefaultRabbit();
}
