/*
 * Declares the remote content API: a manager that requests the item list from the server, keeps
 * the current list and clears the cache, and items that are downloaded or read back from the local
 * cache as texture, binary, text or bundle. ParseContentType turns a server type name into a
 * ContentType by comparing it with each member's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FenleNix.RemoteContent {
	public interface IContentManager {
		ITask<IEnumerable<IContent>> RequestContentList();
		IEnumerable<IContent> GetContentList();
		IContent GetContentById(string id);
		void ClearCache();
	}

	public interface IContent {
		string Identifier { get; }
		ContentType Type { get; }
		DateTime Updated { get; }
		long Size { get; }
		string Url { get; }
		bool LatestInCache { get; }
		string FilePath { get; }
		IProgressTask<Texture2D> DownloadAsTexture();
		IProgressTask<BinaryReader> DownloadAsBinary();
		IProgressTask<StreamReader> DownloadAsText();
		IProgressTask<AssetBundle> DownloadAsBundle();
		ITask<Texture2D> ReadTextureFromCache();
		ITask<BinaryReader> ReadBinaryFromCache();
		ITask<StreamReader> ReadTextFromCache();
		ITask<AssetBundle> ReadBundleFromCache();
	}

	/// <summary>
	/// How an item is meant to be downloaded.
	/// </summary>
	public enum ContentType {
		Texture,
		Binary,
		Text,
		Bundle
	}

	public static class ContentHelper {
		/// <summary>
		/// Matches the server's type name without regard to case; an unknown type throws.
		/// </summary>
		public static ContentType ParseContentType(string type) {
			// Enum.GetValues yields the members in value order; "TEXTURE" and "texture" both give
			// Texture, while "video" throws, which the content tests see as a list that can't be
			// parsed.
			foreach (ContentType contentType in Enum.GetValues(typeof(ContentType))) {
				if (string.Equals(contentType.ToString(), type, StringComparison.OrdinalIgnoreCase)) {
					return contentType;
				}
			}
			throw new ArgumentException("Unknown content type: " + type);
		}
	}
}
