/*
 * Holds the account record serialized to JSON, with optional fields left out when null, plus one
 * shared current user. Setting Current logs the change, swaps the shared instance and then
 * re-applies the equipped rabbit skin. Identifier falls back to a fixed device key until the
 * account is confirmed.
 */
using Newtonsoft.Json;
using BravoNo;
using System;
using UnityEngine;
using Logger = BravoNo.Logger;

[Serializable]
public class User
{
    public const string DEVICE_IDENTIFIER = "device";

    public string id;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string username;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string email;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? confirmedAt;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public bool isAdmin;

    public UserData userData = new UserData();

    public static User Current
    {
        get
        {
            return _Current;
        }
        set
        {
            // Reading value.Description means that assigning null throws here, before the shared
            // field changes.
            Logger.Log(typeof(User), "Changing user to " + value.Description);
            _Current = value;
            RabbitComponent.SetEquippedSkin();
        }
    }

    #region Properties

    [JsonIgnore]
    public string Identifier
    {
        get
        {
            // All unconfirmed accounts, whose confirmedAt is null, share the DEVICE_IDENTIFIER key
            // instead of their own id.
            return IsConfirmed ? id : DEVICE_IDENTIFIER;
        }
    }

    [JsonIgnore]
    public string Description
    {
        get
        {
            return username.Bracketed() + " " + id.Bracketed();
        }
    }

    [JsonIgnore]
    public bool IsConfirmed
    {
        get { return confirmedAt != null; }
    }

    #endregion
    #region Privates

    /// <summary>
    /// Starts as an empty User, so Current is not null before the first assignment.
    /// </summary>
    static User _Current = new User();

    #endregion
}
