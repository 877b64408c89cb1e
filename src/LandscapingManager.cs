/*
 * Batches cell height changes and sends them to the server in one move-land request. Update
 * flushes the queue once it holds more than 10 changes, or after 5 seconds pass without a new one.
 * A successful reply writes the new heights into the editor's island card before the queue is
 * cleared. While a flush awaits its reply, new changes are refused.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

public class LandscapingManager : MonoSingletonAuto<LandscapingManager> {

	static ServerDataManager.ServerResponseDel bgl;
	
	bool flushInProgress = false;
	float flushTimer = 0;

	List<LandscapingRequest> requests = new List<LandscapingRequest>();

	/// <summary>
	/// Returns false while a flush is pending. A second change to the same cell replaces the queued
	/// height instead of adding an entry, and any accepted change restarts the idle timer.
	/// </summary>
	public bool AddRequest(LandscapingRequest newRequest)
	{
		if(flushInProgress)
		{
			return false;
		}

		bool updated = false;

		foreach(LandscapingRequest req in requests)
		{
			if(newRequest.row == req.row && newRequest.column == req.column)
			{
				req.newHeight = newRequest.newHeight;

				updated = true;
				break;
			}
		}

		if(!updated)
		{
			requests.Add(newRequest);
		}

		flushTimer = 0;

		return true;
	}

	public void FlushRequests(ServerDataManager.ServerResponseDel del)
	{
		// With nothing queued, the callback runs at once with false and no server call is made.
		if(requests.Count == 0)
		{
			del(false);

			return;
		}

		// Packs three ints per change as column, row, height: cells 1:2 at height 5 and 3:4 at
		// height 0 become [2, 1, 5, 4, 3, 0].
		int[] changes = new int[requests.Count*3];

		for(int i=0; i<requests.Count; ++i)
		{
			changes[i*3] = requests[i].column;
			changes[i*3+1] = requests[i].row;
			changes[i*3+2] = requests[i].newHeight;
		}

		flushInProgress = true;

		MonoSingletonAuto<ProfileManager>.Instance.RequestMoveLand( changes, 
		                                                           delegate(bool error) {
			// On error the queue is kept, so the same changes go out again on the next flush.
			if(error)
			{
				ServerErrorHandler.ProcessServerError();
			}
			else
			{
				IslandCards islandCard = MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true);
				
				if(islandCard != null)
				{
					MetaCard card = islandCard.FirstCard("island");
					
					if(card != null)
					{
						// Finds each change's cell in the card's parallel X and Y arrays and
						// stores the height in the matching A entry; cells not on the card are
						// left out.
						for(int i=0; i<requests.Count; ++i)
						{
							for(int j=0; j<card.X.Length; ++j)
							{
								if(requests[i].column == card.X[j]
								   && requests[i].row == card.Y[j])
								{
									card.A[j] = requests[i].newHeight;
									
									break;
								}
							}
						}
					}
				}

				requests.Clear();
			}
			
			// The callback runs before flushInProgress is cleared, so any AddRequest calls made
			// inside it are refused.
			del(error);
			
			flushInProgress = false;
		});
	}

	void Update()
	{
		if(!flushInProgress)
		{
			flushTimer += Time.deltaTime;

			if(requests.Count > 10 ||
			   (flushTimer > 5 && requests.Count > 0))
			{
				FlushRequests( delegate(bool error) { } );

				flushTimer = 0;
			}
		}
	}
}
/// <summary>
/// One queued height change for the cell at row and column.
/// </summary>
public class LandscapingRequest
{
    public int row;
    public int column;
    public int newHeight;
	public int oldHeight;
}
