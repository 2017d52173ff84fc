/*
 * Fetches a JSON file through a DownloadCache and hands the caller a KBDataLoaderResult. The
 * downloaded bytes are decoded as UTF-8 and parsed, and the top-level value is taken as an array.
 * Any exception while doing so becomes a failed result carrying the exception message, just as a
 * cache error string does.
 */
using System;
using System.Text;
using UnityEngine;
using LightJson;
using LightJson.Serialization;

namespace KnowledgeBuilder
{
	public class KBDataLoader
	{
		private Action<KBDataLoaderResult> _loadDone;


		public void Load(DownloadCache downloadCache, string jsonURL, Action<KBDataLoaderResult> done)
		{
			// The callback is held per instance, so a second Load before the first finishes
			// replaces it.
			_loadDone = done;

			downloadCache.GetURL(
				jsonURL,
				data =>
				{
					try
					{
						JsonValue json = JsonReader.Parse(Encoding.UTF8.GetString(data));
						JsonArray parsedArray = json.AsJsonArray;
						LoadDone(parsedArray, "", true);
					}
					catch(Exception e)
					{
						Debug.Log($"Error while downloading question from URL. {e}");
						LoadDone(null, e.Message, false);
					}
				},
				s =>
				{
					LoadDone(null, s, false);
				});
		}

		private void LoadDone(JsonArray data, string errorMessage, bool loadedOk)
		{
			_loadDone?.Invoke(new KBDataLoaderResult(data, errorMessage, loadedOk));
		}
	}


	/// <summary>
	/// On failure, Dataset is null and LoadedOK is false; on success, ErrorMessage is empty.
	/// </summary>
	public class KBDataLoaderResult
	{
		public JsonArray Dataset { get; private set; }

		public string ErrorMessage { get; private set; }

		public bool LoadedOK { get; private set; }

		public KBDataLoaderResult (JsonArray data, String errorMessage, bool loadedOk)
		{
			Dataset = data;
			ErrorMessage = errorMessage;
			LoadedOK = loadedOk;
		}
	}
}
