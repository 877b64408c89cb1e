/*
 * Batches commodity collection requests and sends them to ProfileManager in one call once none has
 * been added for over a second. AddRequest rejects requests while a flush is pending and restarts
 * the idle timer. Update counts time only between flushes. A failed flush keeps the queued
 * requests for the next attempt and goes through ServerErrorHandler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CollectionManager : MonoSingletonAuto<CollectionManager>
{
    private List<MetaID> requests = new List<MetaID>();
    private bool flushInProgress;
    private float flushTimer;

    public bool AddRequest(MetaID newRequest)
    {
        if (flushInProgress == true)
        {
            return false;
        }

        requests.AddUnique(newRequest);

        flushTimer = 0.0f;

        return true;
    }

    public bool HasRequest(MetaID request)
    {
        return requests.Contains(request);
    }

    public void FlushRequests(ServerDataManager.ServerResponseDel del)
    {
        flushInProgress = true;

        MonoSingletonAuto<ProfileManager>.Instance.RequestCollectCommodity(requests.ToArray(),
            (error) =>
            {
                if (error == true)
                {
                    ServerErrorHandler.ProcessServerError();
                }
                else
                {
                    requests.Clear();
                }

                del(error);
                // The flag is cleared only after del runs, so AddRequest calls made inside del
                // still return false.
                flushInProgress = false;
            });
    }

    void Update()
    {
        if (flushInProgress == true)
        {
            return;
        }

        flushTimer += Time.deltaTime;

        if ((flushTimer > 1.0f && requests.Count > 0))
        {
            FlushRequests((error) => { });
            flushTimer = 0.0f;
        }
    }
}
