/*
 * Typed accessors for localized strings: each property passes its fixed key to
 * LocalizationManager.GetTranslation. Nested classes group keys under a path prefix, so
 * Errors.NO_INTERNET reads the key Errors/NO_INTERNET. Property names match their keys except
 * where a key holds a character an identifier cannot.
 */
namespace I2.Loc {
	public static class ScriptLocalization {
		/// <summary>
		/// Nothing is cached: each read repeats the lookup, so a caller that stores the string
		/// keeps the text returned at that moment.
		/// </summary>
		public static string PUBLISH {
			get {
				// The key is a plain string literal; renaming the property leaves the key
				// unchanged, and the literal must match the stored term.
				return LocalizationManager.GetTranslation ("PUBLISH");
			}
		}

		public static string BUILDER_ITEMS {
			get {
				return LocalizationManager.GetTranslation ("BUILDER_ITEMS");
			}
		}

		public static string CREATE_NEW_BUILDER_ITEM {
			get {
				return LocalizationManager.GetTranslation ("CREATE_NEW_BUILDER_ITEM");
			}
		}

		public static string CREATE_NEW_RABBIT {
			get {
				return LocalizationManager.GetTranslation ("CREATE_NEW_RABBIT");
			}
		}

		public static string LEVEL_NAME_SAVED {
			get {
				return LocalizationManager.GetTranslation ("LEVEL_NAME_SAVED");
			}
		}

		public static string LEVEL_PACK_NAME_SAVED {
			get {
				return LocalizationManager.GetTranslation ("LEVEL_PACK_NAME_SAVED");
			}
		}

		public static string RABBIT_COLLECTION {
			get {
				return LocalizationManager.GetTranslation ("RABBIT_COLLECTION");
			}
		}

		public static string LEVEL_SAVED {
			get {
				return LocalizationManager.GetTranslation ("LEVEL_SAVED");
			}
		}

		public static string LEVEL_VALIDATED {
			get {
				return LocalizationManager.GetTranslation ("LEVEL_VALIDATED");
			}
		}

		public static string LEVER {
			get {
				return LocalizationManager.GetTranslation ("LEVER");
			}
		}

		public static string PRESSURE_PLATE {
			get {
				return LocalizationManager.GetTranslation ("PRESSURE_PLATE");
			}
		}

		public static string MUST_BE_LINKED {
			get {
				return LocalizationManager.GetTranslation ("MUST_BE_LINKED");
			}
		}

		public static string LEVEL_PUBLISHED {
			get {
				return LocalizationManager.GetTranslation ("LEVEL_PUBLISHED");
			}
		}

		/// <summary>
		/// The key ends in a question mark, which C# identifiers cannot contain, so the property
		/// name ends in an underscore instead.
		/// </summary>
		public static string SAVE_CHANGES_ {
			get {
				return LocalizationManager.GetTranslation ("SAVE_CHANGES?");
			}
		}

		public static string SAVE {
			get {
				return LocalizationManager.GetTranslation ("SAVE");
			}
		}

		public static string UNPUBLISH_LEVEL_DESC {
			get {
				return LocalizationManager.GetTranslation ("UNPUBLISH_LEVEL_DESC");
			}
		}

		/// <summary>
		/// Same naming rule as SAVE_CHANGES_: the key is DELETE_LEVEL? with its question mark.
		/// </summary>
		public static string DELETE_LEVEL_ {
			get {
				return LocalizationManager.GetTranslation ("DELETE_LEVEL?");
			}
		}

		public static string DELETE {
			get {
				return LocalizationManager.GetTranslation ("DELETE");
			}
		}

		public static string UNPUBLISH {
			get {
				return LocalizationManager.GetTranslation ("UNPUBLISH");
			}
		}

		public static string GOLD {
			get {
				return LocalizationManager.GetTranslation ("GOLD");
			}
		}

		public static string HINTS {
			get {
				return LocalizationManager.GetTranslation ("HINTS");
			}
		}

		/// <summary>
		/// Returns the translated text as is; nothing here fills in any placeholder the text may
		/// contain.
		/// </summary>
		public static string LEVEL_PRICE_PARAM {
			get {
				return LocalizationManager.GetTranslation ("LEVEL_PRICE_PARAM");
			}
		}

		public static string UNPUBLISH_TO_EDIT {
			get {
				return LocalizationManager.GetTranslation ("UNPUBLISH_TO_EDIT");
			}
		}

		public static string BEAT_TO_PUBLISH {
			get {
				return LocalizationManager.GetTranslation ("BEAT_TO_PUBLISH");
			}
		}

		public static string PUBLISHED {
			get {
				return LocalizationManager.GetTranslation ("PUBLISHED");
			}
		}

		public static string ITEM_REDEEMED {
			get {
				return LocalizationManager.GetTranslation ("ITEM_REDEEMED");
			}
		}

		public static string EMAIL_SUCCESS {
			get {
				return LocalizationManager.GetTranslation ("EMAIL_SUCCESS");
			}
		}

		public static string DONE {
			get {
				return LocalizationManager.GetTranslation ("DONE");
			}
		}

		public static string TUTORIAL {
			get {
				return LocalizationManager.GetTranslation ("TUTORIAL");
			}
		}

		public static string NEXT {
			get {
				return LocalizationManager.GetTranslation ("NEXT");
			}
		}

		public static string HOTKEYS {
			get {
				return LocalizationManager.GetTranslation ("HOTKEYS");
			}
		}

		public static string ALREADY_TIPPED {
			get {
				return LocalizationManager.GetTranslation ("ALREADY_TIPPED");
			}
		}

		public static string COMMUNITY_LEVELS {
			get {
				return LocalizationManager.GetTranslation ("COMMUNITY_LEVELS");
			}
		}

		public static string CREATE_LEVEL {
			get {
				return LocalizationManager.GetTranslation ("CREATE_LEVEL");
			}
		}

		public static string SPECTATE {
			get {
				return LocalizationManager.GetTranslation ("SPECTATE");
			}
		}

		/// <summary>
		/// Every property in this class reads a key prefixed with Effects/, so the class name acts
		/// as the category part of the key.
		/// </summary>
		public static class Effects {
			public static string BURNED {
				get {
					return LocalizationManager.GetTranslation ("Effects/BURNED");
				}
			}

			public static string CHARMED {
				get {
					return LocalizationManager.GetTranslation ("Effects/CHARMED");
				}
			}

			public static string FROZEN {
				get {
					return LocalizationManager.GetTranslation ("Effects/FROZEN");
				}
			}

			public static string POISONED {
				get {
					return LocalizationManager.GetTranslation ("Effects/POISONED");
				}
			}
		}

		/// <summary>
		/// Error message keys, all under the Errors/ prefix; each property name is the part after
		/// the slash.
		/// </summary>
		public static class Errors {
			public static string NO_INTERNET {
				get {
					return LocalizationManager.GetTranslation ("Errors/NO_INTERNET");
				}
			}

			public static string UNKNOWN {
				get {
					return LocalizationManager.GetTranslation ("Errors/UNKNOWN");
				}
			}

			public static string UNDER_MAINTENANCE {
				get {
					return LocalizationManager.GetTranslation ("Errors/UNDER_MAINTENANCE");
				}
			}

			public static string CORRUPT_RESPONSE_DATA {
				get {
					return LocalizationManager.GetTranslation ("Errors/CORRUPT_RESPONSE_DATA");
				}
			}

			public static string DELETE_WHILE_EDITING {
				get {
					return LocalizationManager.GetTranslation ("Errors/DELETE_WHILE_EDITING");
				}
			}

			public static string PURCHASE_FAILED {
				get {
					return LocalizationManager.GetTranslation ("Errors/PURCHASE_FAILED");
				}
			}

			public static string NEED_MORE_HINTS {
				get {
					return LocalizationManager.GetTranslation ("Errors/NEED_MORE_HINTS");
				}
			}

			public static string SIGN_IN_TO_PLAY {
				get {
					return LocalizationManager.GetTranslation ("Errors/SIGN_IN_TO_PLAY");
				}
			}

			public static string OBJECT_MISSING {
				get {
					return LocalizationManager.GetTranslation ("Errors/OBJECT_MISSING");
				}
			}

			public static string MISSING_EMAIL {
				get {
					return LocalizationManager.GetTranslation ("Errors/MISSING_EMAIL");
				}
			}

			public static string INVALID_EMAIL {
				get {
					return LocalizationManager.GetTranslation ("Errors/INVALID_EMAIL");
				}
			}

			public static string MISSING_USERNAME {
				get {
					return LocalizationManager.GetTranslation ("Errors/MISSING_USERNAME");
				}
			}

			public static string LENGTH_USERNAME {
				get {
					return LocalizationManager.GetTranslation ("Errors/LENGTH_USERNAME");
				}
			}

			public static string LENGTH_PASSWORD_MAX {
				get {
					return LocalizationManager.GetTranslation ("Errors/LENGTH_PASSWORD_MAX");
				}
			}

			public static string LENGTH_PASSWORD_MIN {
				get {
					return LocalizationManager.GetTranslation ("Errors/LENGTH_PASSWORD_MIN");
				}
			}

			public static string CONFIRM_PASSWORD {
				get {
					return LocalizationManager.GetTranslation ("Errors/CONFIRM_PASSWORD");
				}
			}

			public static string CONFIRM_PW_MISMATCH {
				get {
					return LocalizationManager.GetTranslation ("Errors/CONFIRM_PW_MISMATCH");
				}
			}

			public static string AGREE_TOS {
				get {
					return LocalizationManager.GetTranslation ("Errors/AGREE_TOS");
				}
			}

			public static string MISSING_PASSWORD {
				get {
					return LocalizationManager.GetTranslation ("Errors/MISSING_PASSWORD");
				}
			}

			public static string CAMPAIGN_DOWNLOAD_FAILED {
				get {
					return LocalizationManager.GetTranslation ("Errors/CAMPAIGN_DOWNLOAD_FAILED");
				}
			}
		}

		/// <summary>
		/// Gameplay/ keys, following the same prefix rule as the other nested classes.
		/// </summary>
		public static class Gameplay {
			public static string CAGED_RABBIT_THANKS_TEXT {
				get {
					return LocalizationManager.GetTranslation ("Gameplay/CAGED_RABBIT_THANKS_TEXT");
				}
			}

			public static string CAGED_RABBIT_HELP_TEXT {
				get {
					return LocalizationManager.GetTranslation ("Gameplay/CAGED_RABBIT_HELP_TEXT");
				}
			}
		}

		/// <summary>
		/// Keys under the KingKarat/ prefix; each property name repeats the key's term part.
		/// </summary>
		public static class KingKarat {
			public static string FOLLOW_ME {
				get {
					return LocalizationManager.GetTranslation ("KingKarat/FOLLOW_ME");
				}
			}

			public static string WAIT {
				get {
					return LocalizationManager.GetTranslation ("KingKarat/WAIT");
				}
			}
		}
	}
}
