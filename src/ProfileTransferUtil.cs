using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Collections;

public class ProfileTransferUtil : MonoSingletonAuto<ProfileTransferUtil>
{
	public enum Result
	{
		Success,
		ServerError,
		NoSocialAccount,
		SocialAccountMismatch,
		ProfileNotReady,
		ProfileInCartel,
		ProfileHasIAP,
		InvalidCodeOrExpired,
		SourceProfileAlreadyLinked,
		TargetProfileAlreadyLinked,
		SameSocialPlatform,
		CannotPrepareUidFile,
		SessionNotEstablished,
		DeviceNotSupported,
		CodeRejected,
	}
	public enum CodeSource
	{
		ServerGenerated,
		Facebook,
	}

	private Result lastResult;				// result of the last request/query
	private string cachedSocialAccountID;	// cached social account id associated with this device
	private string cachedSocialProvider;	// cached social account provider (e.g. 'facebook') for this device
	private bool roleEstablished;			// ready for generate/transfer
	private string generatedCode;			// client-generated unique code (in the form of 'SERVERRESPONSE:CODE')
	private ServerTime codeExpireTime;		// time to expire the client-generated unique code
	private PreviewItemsBuilder previewItemsBuilder;	// installed builder for the preview items list
	private List<string> previewItems = new List<string>(8);

	// A function delegate (installable at runtime) that builds the preview item list for Recreate Profile panel.
	// We'll use a generic method from ProfileTransferUtil for the default, but some games (e.g. ultimatebattle)
	//	 may wish to define their own function since they do not require generic Preview for their implementation.
	public delegate void      PreviewItemsBuilder(MetaProfilePeek profilePeek, List<string> items);

	// ======================================================================
	// INTERFACE

	private void Awake()
	{
		// Until EstablishSocialAccountStatus succeeds, the last result reads as
		// SessionNotEstablished.
		lastResult = Result.SessionNotEstablished;

		// Clearing the code and the session at startup means every request fails with
		// SessionNotEstablished until both the social check and a role check pass.
		InvalidateGeneratedCode();
		InvalidateSession();

		// The default preview builder is installed here; InstallPreviewItemsBuilder can replace it
		// later, and passing null puts this default back.
		InstallPreviewItemsBuilder(BuildPreviewItemsFromPeekList);
	}

	// ------------------------------------------------------------------
	// Public method to determine whether the transfer feature is currently supported by the device/build
	public bool IsSupportedForDevice()
	{
		// Find out whether consts has transfer support enabled
		return MetaConstsManager.metaConsts.profTransferEnabled;
	}

	// Public method to establish the social account status for this instance of the application; this in a
	//	 synchronous method that will never call a server, but will use the social platform state and account data
	public Result EstablishSocialAccountStatus()
	{
		// The session is cleared before any check, so a failed call also drops a session that was
		// valid before.
		InvalidateSession();

		// Check device/build transfer support
		if (!IsSupportedForDevice())
		{
			return SetLastResultCode(Result.DeviceNotSupported);
		}

		// Check social account status first
		if (!MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated())
		{
			return SetLastResultCode(Result.NoSocialAccount);
		}

		// Check social account 'mismatch'
		if (!MonoSingletonAuto<ProfileManager>.Instance.IsProfileSecuredAgainstCurrentSocialAccount())
		{
			return SetLastResultCode(Result.SocialAccountMismatch);
		}

		// Social account matches; save info for later usage
		cachedSocialAccountID = MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.GetUserID();
		// The provider cached here is the login handler's auth provider, not a value from the
		// social helper; both cached values must be non-empty for IsSocialAccountEstablished.
		cachedSocialProvider = GetExpectedSocialPlatfomCode();

		return SetLastResultCode(Result.Success);
	}

	// Public method to validate whether the current profile is suitable for participating in the game transfer flow
	//	 as the SOURCE; this uses the Consts-based numeric ranges to determine whether the current players profile
	//	 meets certain minimum/maximum hero level requirements for this title.
	// This method should be used to control whether a 'Transfer' button on an options screen is enabled or not.
	public Result ValidateSourceRoleParticipation()
	{
		// The role flag is cleared first, so any failed or early return leaves IsSessionValid
		// false until the validation passes again.
		roleEstablished = false;

		// Check session validity first
		if (!IsSocialAccountEstablished())
		{
			return SetLastResultCode(Result.SessionNotEstablished);
		}

		// Check out hero level against profile ready range
		int heroLevel = MonoSingletonAuto<ProfileManager>.Instance.GetHeroXPLevel();
		int minHeroLevel = MetaConstsManager.metaConsts.profTransferSourceRoleMinLevel;
		int maxHeroLevel = MetaConstsManager.metaConsts.profTransferSourceRoleMaxLevel;
		// A limit of zero or less turns that bound off; e.g. min 5 with max 0 accepts any level of
		// 5 or more.
		if (minHeroLevel > 0 && heroLevel < minHeroLevel)
		{
			return SetLastResultCode(Result.ProfileNotReady);
		}
		if (maxHeroLevel > 0 && heroLevel > maxHeroLevel)
		{
			return SetLastResultCode(Result.ProfileNotReady);
		}

		// Source role is valid
		roleEstablished = true;

		return SetLastResultCode(Result.Success);
	}

	// Public method to validate whether the current profile is suitable for participating in the game transfer flow
	//	 as the TARGET; this uses the Consts-based numeric ranges to determine whether the current players profile
	//	 meets certain minimum/maximum hero level requirements for this title.
	public Result ValidateTargetRoleParticipation()
	{
		roleEstablished = false;

		// Check session validity first
		if (!IsSocialAccountEstablished())
		{
			return SetLastResultCode(Result.SessionNotEstablished);
		}

		// Check out hero level against profile ready range
		int heroLevel = MonoSingletonAuto<ProfileManager>.Instance.GetHeroXPLevel();
		int minHeroLevel = MetaConstsManager.metaConsts.profTransferTargetRoleMinLevel;
		int maxHeroLevel = MetaConstsManager.metaConsts.profTransferTargetRoleMaxLevel;
		if (minHeroLevel > 0 && heroLevel < minHeroLevel)
		{
			return SetLastResultCode(Result.ProfileNotReady);
		}
		if (maxHeroLevel > 0 && heroLevel > maxHeroLevel)
		{
			return SetLastResultCode(Result.ProfileNotReady);
		}

		// Check whether the player is already in a cartel
		if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
		{
			return SetLastResultCode(Result.ProfileInCartel);
		}

		// Check whether the player has already done an IAP (if so, refuse)
		if (MonoSingletonAuto<ProfileManager>.Instance.FindCard("commodityIAPsBought") != null)
		{
			return SetLastResultCode(Result.ProfileHasIAP);
		}

		roleEstablished = true;

		return SetLastResultCode(Result.Success);
	}

	// Public method to request server to generate a unique transfer code.  Note that the code will be prefixed
	//	 with a string generated by the server (randomly) and will be saved in 'generatedCode'.	It's up to
	//	 the caller to call 'GetGeneratedCode' to retrieve the non-prefixed string portion of the code.
	//	 Calling this function when a valid code exists will return the same code with 'Success'.
	public void RequestGenerateCode(Action<Result> resultHandler)
	{
		StartCoroutine(RequestGenerateCode_Async(resultHandler));
	}
	private IEnumerator RequestGenerateCode_Async(Action<Result> resultHandler)
	{
		if (!IsSessionValid())
		{
			SetLastResultCode(Result.SessionNotEstablished);
			if (resultHandler != null) resultHandler(GetLastResultCode());
			yield break;
		}

		// An unexpired code is handed back without a server call, so repeated requests return the
		// same code until it expires.
		if (IsGeneratedCodeValid())
		{
			SetLastResultCode(Result.Success);
			if (resultHandler != null) resultHandler(GetLastResultCode());
			yield break;
		}

		// Async server call

		bool gotResponse = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestGenerateCode((error) =>
			{
				if (error)
				{
					// Communication error
					SetLastResultCode(Result.ServerError);
				}
				else
				{
					// A graceful server failure clears any code, so the validity check below
					// reports CodeRejected.
					if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail)
					{
						// Server has responded with bad data (should not happen since client is formatting the code)
						InvalidateGeneratedCode();
					}
					else
					{
						// Client code provided by server
						generatedCode = MonoSingletonAuto<ProfileManager>.Instance.TransferCode.Code;
						codeExpireTime = MonoSingletonAuto<ProfileManager>.Instance.TransferCode.ValidTill;
					}

					// If the code is still empty, caller will need to refresh
					if (IsGeneratedCodeValid())
					{
						SetLastResultCode(Result.Success);
					}
					else
					{
						SetLastResultCode(Result.CodeRejected);
					}
				}

				// The coroutine below polls this flag once per frame; it must be set on every
				// branch or the handler is never called.
				gotResponse = true;
			}
		);

		// Await response

		while (!gotResponse)
		{
			yield return null;
		}

		// Call requested callback when done

		if (resultHandler != null) resultHandler(GetLastResultCode());
	}

	// Public method to request server to verify a transfer code and to send down a preview of the
	//	 profile it belongs to.  On success, the preview items can be retrieved with 'GetPreviewItems'.
	public void RequestPreview(string transferCode, Action<Result> resultHandler, CodeSource transferCodeSource = CodeSource.ServerGenerated)
	{
		StartCoroutine(RequestPreview_Async(transferCode, resultHandler, transferCodeSource));
	}
	private IEnumerator RequestPreview_Async(string transferCode, Action<Result> resultHandler, CodeSource transferCodeSource)
	{
		if (!IsSessionValid())
		{
			SetLastResultCode(Result.SessionNotEstablished);
			if (resultHandler != null) resultHandler(GetLastResultCode());
			yield break;
		}

		// Validate parameters
		if (string.IsNullOrEmpty(transferCode))
		{
			SetLastResultCode(Result.InvalidCodeOrExpired);
			if (resultHandler != null) resultHandler(GetLastResultCode());
			yield break;
		}

		// Fixup code before sending to server
		transferCode = FixUpTransferCode(transferCode, transferCodeSource);

		// Error if user has entered own generated code
		if (IsGeneratedCodeValid() &&
			transferCode == generatedCode)
		{
			SetLastResultCode(Result.SameSocialPlatform);
			if (resultHandler != null) resultHandler(GetLastResultCode());
			yield break;
		}

		// Async server call

		bool gotResponse = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestVerifyCode(
			transferCode,
			cachedSocialAccountID,
			cachedSocialProvider,
			(error) =>
			{
				if (error)
				{
					// Communication error
					SetLastResultCode(Result.ServerError);
				}
				else
				{
					int serverError = 0;
					if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail)
					{
						// Parse specific server error code out of the error string
						serverError = GetErrorCodeFromServerErrorString();
					}

					// Error numbers are specific to the verify call: 0 success, 1 bad code or
					// session, 2 same platform, 3 source linked, 4 target linked. Anything else,
					// including -1 for an unparsable string, becomes CodeRejected.
					switch (serverError)
					{
						case 0:
						{
							// Code and social account established
							BuildPreviewItems(MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek);
							SetLastResultCode(Result.Success);
							break;
						}

						case 1:
						{
							// Server has responded with code or sessionid error
							SetLastResultCode(Result.InvalidCodeOrExpired);
							break;
						}

						case 2:
						{
							// Server has responded with social platform fail
							SetLastResultCode(Result.SameSocialPlatform);
							break;
						}

						case 3:
						{
							// Server has responded with source fail
							SetLastResultCode(Result.SourceProfileAlreadyLinked);
							break;
						}

						case 4:
						{
							// Server has responded with target fail
							SetLastResultCode(Result.TargetProfileAlreadyLinked);
							break;
						}

						default:
						{
							// Server has responded with bad data, code failure
							SetLastResultCode(Result.CodeRejected);
							break;
						}
					}
				}

				gotResponse = true;
			}
		);

		// Await response

		while (!gotResponse)
		{
			yield return null;
		}

		// Call requested callback when done

		if (resultHandler != null) resultHandler(GetLastResultCode());
	}

	// Public method to request server to transfer profile from transfer code to existing account (device)
	public void RequestTransfer(string transferCode, Action<Result> resultHandler, CodeSource transferCodeSource = CodeSource.ServerGenerated)
	{
		StartCoroutine(RequestTransfer_Async(transferCode, resultHandler, transferCodeSource));
	}
	private IEnumerator RequestTransfer_Async(string transferCode, Action<Result> resultHandler, CodeSource transferCodeSource)
	{
		if (!IsSessionValid())
		{
			SetLastResultCode(Result.SessionNotEstablished);
			if (resultHandler != null) resultHandler(GetLastResultCode());
			yield break;
		}

		// Validate parameters
		if (string.IsNullOrEmpty(transferCode))
		{
			SetLastResultCode(Result.InvalidCodeOrExpired);
			if (resultHandler != null) resultHandler(GetLastResultCode());
			yield break;
		}

		// Fixup code before sending to server
		transferCode = FixUpTransferCode(transferCode, transferCodeSource);

		// Async server call

		bool gotResponse = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestTransferProfile(
			transferCode,
			cachedSocialAccountID,
			cachedSocialProvider,
			(error) =>
			{
				if (error)
				{
					// Communication error
					SetLastResultCode(Result.ServerError);
				}
				else
				{
					int serverError = 0;
					if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail)
					{
						// Parse specific server error code out of the error string
						serverError = GetErrorCodeFromServerErrorString();
					}

					// The transfer call uses its own numbering: here 2 means the source is already
					// linked, unlike in RequestPreview.
					switch (serverError)
					{
						case 0:
						{
							// Server allowed transfer
							Result result = PrepareNewUidFile();
							InvalidateSession();
							SetLastResultCode(result);
							break;
						}

						case 1:
						{
							// Server has responded with code or sessionid error
							SetLastResultCode(Result.InvalidCodeOrExpired);
							break;
						}

						case 2:
						{
							// Server has responded with source profile already linked
							SetLastResultCode(Result.SourceProfileAlreadyLinked);
							break;
						}

						default:
						{
							// Server has responded with bad data, code failure
							SetLastResultCode(Result.CodeRejected);
							break;
						}
					}
				}

				gotResponse = true;
			}
		);

		// Await response

		while (!gotResponse)
		{
			yield return null;
		}

		// Call requested callback when done

		if (resultHandler != null) resultHandler(GetLastResultCode());
	}

	// Public method to retrieve the server-generated code.  It's up to the caller to call 'IsGeneratedCodeValid'
	//	 prior to retrieving this code.
	public string GetGeneratedCode()
	{
		// This returns the part after the first ':'; if the code is empty, has no ':', or ends
		// with ':', it comes back unchanged.
		return StripPrefixFromCode(generatedCode);
	}

	// Public method to determine whether the current generated code is valid (will not expire prior to transfer)
	public bool IsGeneratedCodeValid()
	{
		// A code counts as valid only when it is non-empty, has an expiry, and that expiry is not
		// yet past.
		if (string.IsNullOrEmpty(generatedCode))
		{
			return false;
		}

		if (codeExpireTime == null)
		{
			return false;
		}

		if (codeExpireTime.IsInThePast())
		{
			return false;
		}

		return true;
	}

	// Public method to retrieve the seconds remaining until code expiration
	public double GetTimeRemaining()
	{
		if (IsGeneratedCodeValid())
		{
			// GetTimeRemaining reports 0 for an invalid or expired code rather than a negative
			// number.
			return codeExpireTime.SpanToServer().TotalSeconds;
		}
		else
		{
			return 0;
		}
	}

	// Public method to retrieve the preview items list (only valid for RequestPreview)
	public string[] GetPreviewItems()
	{
		// A copy is returned, so callers cannot change the internal list; it holds the items from
		// the last successful preview.
		return previewItems.ToArray();
	}

	// Public method to determine how many characters the current UI should accept for entry
	public int GetNumExpectedDigits()
	{
		// The fixed count the UI should accept for code entry.
		return 13;
	}
	
	// Public method to get the 'expected' social platform string
	public string GetExpectedSocialPlatfomCode()
	{
		return MonoSingletonAuto<ProfileManager>.Instance.GetLoginHandlerAuthProvider();
	}

	// Public method to determine whether the local device (e.g. for iOS, Documents folder) has a local backup fo the UID file
	public bool HasLocalBackup()
	{
		return MonoSingletonAuto<ServerDataManager>.Instance.HasBackupUIDFile();
	}

	// Method to make a local backup file of the current UID.  This operation is 'silently' called
	//	 while preparing the device for a transferred profile, when enabled in Consts.
	private void MakeLocalBackup()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.BackupUIDFile();
	}

	// Public method to restore the player profile from a local backup file (about to remove, changed policy)
	public Result RestoreLocalBackup()
	{
		bool success = MonoSingletonAuto<ServerDataManager>.Instance.RestoreUIDFile();
		if (!success)
		{
			return SetLastResultCode(Result.CannotPrepareUidFile);
		}

		return SetLastResultCode(Result.Success);
	}

	// ------------------------------------------------------------------
	// PRIVATE METHODS

	// Method to 'prepare' a local instance of UIDFile for the current device.  This method has current been
	//	 mased based on Safe Haven concepts, which will include 'backup' and restore operations.  This
	//	 needs to change in the future as other games will not have such flexibility or options.
	// This method will prepare device-resident data for the new user profile, ensuring that the old profile
	//	 also exists, in case the user chooses to reinstate the old profile after linking (theory).
	private Result PrepareNewUidFile()
	{
		// When consts enable it, a backup is taken before the delete, so the old profile can be
		// brought back with RestoreLocalBackup.
		if (MetaConstsManager.metaConsts.profTransferMakeBackup)
		{
			// Create a backup before we proceed
			MakeLocalBackup();
		}

		// Destroy the current playeruid.dat
		bool success = MonoSingletonAuto<ServerDataManager>.Instance.DeleteUIDFile();
		// If the delete fails, the result is CannotPrepareUidFile even though the server has
		// already allowed the transfer.
		if (!success)
		{
			return SetLastResultCode(Result.CannotPrepareUidFile);
		}
		return SetLastResultCode(Result.Success);
	}

	// ------------------------------------------------------------------
	// HELPERS

	// Method to set the last result and to log the result code
	private Result SetLastResultCode(Result r)
	{
		lastResult = r;
		Debug.Log("[TRANSFER CONTROLLER] Last Result = " + GetLastResultCode());
		return r;
	}

	// Public method to return the last result code
	public Result GetLastResultCode()
	{
		return lastResult;
	}

	// ------------------------------------------------------------------
	// PRIVATE METHODS

	private void InvalidateGeneratedCode()
	{
		generatedCode = string.Empty;
		codeExpireTime = null;
	}

	private string StripPrefixFromCode(string code)
	{
		if (string.IsNullOrEmpty(code))
		{
			return code;
		}

		int pos = code.IndexOf(":");
		// A ':' as the last character would leave an empty code, so the code is returned whole
		// instead.
		if (pos < 0 || pos >= code.Length - 1)
		{
			return code;
		}

		return code.Substring(pos + 1);
	}

	private string FixUpTransferCode(string transferCode, CodeSource transferCodeSource)
	{
		switch (transferCodeSource)
		{
			case CodeSource.ServerGenerated:
			transferCode = AddPrefixToCode(transferCode, "SG:");
			break;

			case CodeSource.Facebook:
			transferCode = AddPrefixToCode(transferCode, "FB:");
			break;
		}

		// Server expects the code to be uppercase
		transferCode = transferCode.ToUpper();

		return transferCode;
	}

	private string AddPrefixToCode(string code, string prefix)
	{
		if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(prefix))
		{
			return code;
		}
		return prefix + code;
	}

	private bool IsSocialAccountEstablished()
	{
		return (!string.IsNullOrEmpty(cachedSocialAccountID) && !string.IsNullOrEmpty(cachedSocialProvider));
	}

	private bool IsSessionValid()
	{
		return roleEstablished && IsSocialAccountEstablished();
	}

	private void InvalidateSession()
	{
		cachedSocialAccountID = string.Empty;
		cachedSocialProvider = string.Empty;
		roleEstablished = false;
	}

	// Count any commodities named 'customNameID' (e.g. 'commodityGreenCoins') in the card info
	//	 sent down by the server.  Many games will need to override this method to provide their
	//	 own meaningful status mapped to the CommodityDefinitions database, or to account
	//	 for other card types to be preserved.
	// Alternatively, the 'BuildPreviewItemsFromPeekList' builder function can be replaced by
	//	 a more sophisticated approach, as noted by the 'UltimateBattle' title.
	public int GetCommodityCount(MetaProfilePeek profilePeek, string friendlyID)
	{
		int count = 0;
		if (profilePeek.Cards != null)
		{
			// Null cards are skipped, and the values of every card with a matching FID are added
			// together; if nothing matches, the count is 0.
			for (int i = 0; i<profilePeek.Cards.Length; ++i)
			{
				MetaCard card = profilePeek.Cards[i];
				if (card == null)
				{
					continue;
				}

				// Check card type for all commodities named 'customNameID'
				if (card.FID != friendlyID)
				{
					continue;
				}

				// Update quantity
				count += card.Value;
			}
		}
		return count;
	}
	/// <summary>
	/// The level comes from the definition of the first hero card that has one; 1 is the fallback
	/// when no such card is found.
	/// </summary>
	private int GetHeroLevel(MetaProfilePeek profilePeek)
	{
		if (profilePeek.Cards != null)
		{
			for (int i = 0; i < profilePeek.Cards.Length; ++i)
			{
				MetaCard card = profilePeek.Cards[i];
				if (card == null)
				{
					continue;
				}

				// Check card type for hero description
				if (card.Type() != ProfileManager.HeroCardType)
				{
					continue;
				}

				// Check card definition for level value
				HeroCardDefinition cDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(card.FID);
				if (cDef != null)
				{
					return cDef.level;
				}
			}
		}
		return 1;
	}

	// Server code will be the first part of the string (e.g. 'CODEERRORFALSE:7') so we chop off the string
	//	 after the ':' to arrive at the specific error code
	private int GetErrorCodeFromServerErrorString()
	{
		string error = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
		if (!string.IsNullOrEmpty(error))
		{
			// Only the text after the first ':' is parsed, e.g. "CODEERRORFALSE:7" gives 7. A
			// missing or non-numeric part gives -1, which the callers' default cases treat as
			// CodeRejected.
			string[] parts = error.Split(':');
			int ret;
			if (parts.Length > 1 && int.TryParse(parts[1], out ret))
			{
				return ret;
			}
		}
		return -1;
	}

	// Public method to allow consumers to install custom builder function for preview items list
	public void InstallPreviewItemsBuilder(PreviewItemsBuilder builder)
	{
		if (builder == null)
		{
			builder = BuildPreviewItemsFromPeekList;
		}

		previewItemsBuilder = builder;
	}
	private void BuildPreviewItems(MetaProfilePeek profilePeek)
	{
		// The list is cleared before building, so a preview never keeps items from an earlier one.
		previewItems.Clear();

		if (previewItemsBuilder != null)
		{
			previewItemsBuilder(profilePeek, previewItems);
		}
	}

	// Method to build preview items list from a 'string' array in Consts-DB;  this method requires very little
	//	 code or title-specific implementation besides installing it via MonoSingletonAuto<ProfileTransferUtil>.InstallPreviewItemsBuilder,
	//	 using a 'string[]' ackage called 'profTransferPeekList', which defines a list of things the
	//	 developer wishes to display to the user as proof that the code and profile is correct.
	// Some titles may need to get more sophisticated, in which case they should write their own builder function
	//	 (see: ultimatebattle).
	private void BuildPreviewItemsFromPeekList(MetaProfilePeek profilePeek, List<string> items)
	{
		// Support array-based strings in the following format:
		//	 {"type:fieldname", "type:fieldname", ...};
		// Where 'type' can be 'field', 'commodity', 'playerLevel', or 'heroLevel'
		string[] itemList = MetaConstsManager.metaConsts.profTransferPeekList;
		// Each entry must be exactly "type:name"; unknown types, malformed entries and null field
		// values are logged and skipped, so the preview can have fewer items than the list.
		foreach (var item in itemList)
		{
			bool itemProcessed = false;
			string[] pair = item.Split(':');
			if (pair.Length == 2)
			{
				switch (pair[0])
				{
					case "field":
					{
						// Retrieve the value field from the MetaProfilePeek class using reflection
						Type t = profilePeek.GetType();
						if (t != null)
						{
							FieldInfo fi = t.GetField(pair[1]);
							if (fi != null)
							{
								object o = fi.GetValue(profilePeek);
								if (o != null)
								{
									items.Add(o.ToString());
									itemProcessed = true;
								}
							}
						}
						break;
					}

					case "commodity":
					{
						// Search the payload item list for this (string) commodity type
						int count = GetCommodityCount(profilePeek, "commodity" + pair[1]);
						items.Add(count.ToString());
						itemProcessed = true;
						break;
					}

					// Both types show the same hero-card level.
					case "playerLevel":
					case "heroLevel":
					{
						// Search the payload item list for the hero card using special method
						int level = GetHeroLevel(profilePeek);
						items.Add(level.ToString());
						itemProcessed = true;
						break;
					}
				}
			}

			if (!itemProcessed)
			{
				// Unknown preview item in list
				Debug.LogWarning("[ProfileTransferUtil] Ignoring peek item : " + item);
			}
		}
	}

	public void AddTransferCompleteListener()
	{
	}

	public void RemoveTransferCompleteListener()
	{
	}
}
