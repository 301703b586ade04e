/*
 * Client calls for the user's rabbits: listing light versions, fetching a full one, creating,
 * updating and deleting. Each call addresses /rabbits or /rabbits/{id} and goes through the
 * inherited SendRequest.
 */
using BravoNo;
using System.Collections.Generic;
using UnityEngine;

public class RemoteRabbitManager : RemoteObjectManager
{
    #region Paths

    const string RABBITS_PATH = "/rabbits";

    static string RABBIT_PATH(string rabbitId)
    {
        return $"{RABBITS_PATH}/{rabbitId}";
    }

    #endregion

    public void GetRabbits(MonoBehaviour requestingComponent, GenericCompletion<List<LightRabbit>> Completion)
    {
        var request = GETRequest(RABBITS_PATH);
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void GetRabbit(LightRabbit rabbit, MonoBehaviour requestingComponent, GenericCompletion<Rabbit> Completion)
    {
        // Takes a LightRabbit, as listed by GetRabbits, and returns the full Rabbit with the same
        // id.
        var request = GETRequest(RABBIT_PATH(rabbit.id));
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void CreateNewRabbit(string skinName, MonoBehaviour requestingComponent, GenericCompletion<string> Completion)
    {
        var request = POSTRequest(RABBITS_PATH);
        // A throwaway LightRabbit carries the skin name, and only its skinName field is serialized
        // as the body.
        var sendData = new LightRabbit { skinName = skinName }.ToJSON(new List<string> { "skinName" });
        // Custom parser: the reply is read as a Rabbit, and only its id reaches Completion, so the
        // caller gets the new rabbit's id rather than the object.
        SendRequest(request, requestingComponent, sendData, (string responseString) =>
        {
            return GenericHelper.FromJSON<Rabbit>(responseString).id;

        }, Completion);
    }

    public void UpdateRabbit(Rabbit rabbit, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = PUTRequest(RABBIT_PATH(rabbit.id));
        SendRequest(request, requestingComponent, sendData: rabbit.ToJSON(), Completion: Completion);
    }

    public void DeleteRabbit(Rabbit rabbit, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = DELETERequest(RABBIT_PATH(rabbit.id));
        SendRequest(request, requestingComponent, Completion: Completion);
    }
}
