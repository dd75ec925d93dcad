/*
 * Tests the editor content manager against a local server: list requests and parse failures, the
 * saved list across restarts, downloads of each type and reads from the cache, freshness by update
 * time, failures that reach the main loop, locked files, interrupted downloads and clearing. Each
 * test starts with no saved list and an empty cache directory. Serve publishes a list whose items
 * point back at the server, and each file body names its title and update time, so a test can tell
 * which copy it got.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FenleNix.Default;
using FenleNix.Default.RemoteContent;
using FenleNix.RemoteContent;
using Xunit;

namespace FenleNix.Tests {
	public class RemoteContentTests : IDisposable {
		private const string ListPath = "/aps/demo/remote_resources";
		private readonly TestServer _server = new TestServer();

		public RemoteContentTests() {
			// A new manager loads the list saved in the temp directory, as the restart test shows,
			// so deleting it keeps one test from seeing another's list.
			File.Delete(Path.Combine(Path.GetTempPath(), "content_list"));
			if (Directory.Exists(Content.CacheDir)) Directory.Delete(Content.CacheDir, true);
			Directory.CreateDirectory(Content.CacheDir);
			SdkEditor.SetAppId("demo", _server.Url);
		}

		public void Dispose() {
			_server.Dispose();
		}

		/// <summary>
		/// Takes title and type pairs; an odd trailing element is dropped by the integer division,
		/// so ("a", "text", "b") gives 3 / 2 = 1 item. Every item claims a size of 3.
		/// </summary>
		private IContentManager Serve(string updated, params string[] titlesAndTypes) {
			var items = new string[titlesAndTypes.Length / 2];
			for (var i = 0; i < items.Length; i++) {
				var title = titlesAndTypes[2 * i];
				items[i] = "{\"title\":\"" + title + "\",\"type\":\"" + titlesAndTypes[2 * i + 1] + "\",\"size\":3,\"updated_at\":\""
					+ updated + "\",\"attachment\":{\"url\":\"" + _server.Url + "files/" + title + "\"}}";
				_server.Answer("/files/" + title, "bytes of " + title + " at " + updated);
			}
			_server.Answer(ListPath, "[" + string.Join(",", items) + "]");
			// The tests expect a manager obtained earlier to see the list fetched through a later
			// one.
			return SdkEditor.GetContentManager();
		}

		private static string Text(byte[] bytes) {
			return Encoding.UTF8.GetString(bytes);
		}

		[Fact]
		public void RequestsTheContentList() {
			// Type names are matched regardless of case, so "text" and "Texture" both parse.
			var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text", "logo.png", "Texture");
			var task = Engine.Pump(manager.RequestContentList());

			Assert.True(task.IsSuccessful, task.Error);
			Assert.Equal(new[] { "notes.txt", "logo.png" }, manager.GetContentList().Select(c => c.Identifier));
			var logo = manager.GetContentById("logo.png");
			Assert.Equal(ContentType.Texture, logo.Type);
			// An update time without an offset is read as UTC.
			Assert.Equal(new DateTime(2026, 11, 2, 10, 0, 0, DateTimeKind.Utc), logo.Updated);
			Assert.Equal(_server.Url + "files/logo.png", logo.Url);
		}

		[Fact]
		public void ListsThatDoNotParseAndServersThatAreDownFailTheRequest() {
			// One unknown type ("video") fails the whole list, not only its item.
			var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text", "clip.mp4", "video");
			var unknownType = Engine.Pump(manager.RequestContentList());
			Assert.Equal("Can't parse content list", unknownType.Error);
			// An array whose entries are not objects also fails to parse.
			_server.Answer(ListPath, "[1]");
			Assert.Equal("Can't parse content list", Engine.Pump(manager.RequestContentList()).Error);

			_server.Dispose();
			Assert.False(Engine.Pump(manager.RequestContentList()).IsSuccessful);
		}

		[Fact]
		public void ARestartLoadsTheLastListThatParsedOrAnEmptyOne() {
			Engine.Pump(Serve("2026-11-02T10:00:00", "notes.txt", "text").RequestContentList());
			// This failed parse must not replace the saved list, so the restarted manager below
			// still loads notes.txt.
			_server.Answer(ListPath, "not json");
			Assert.Equal("Can't parse content list", Engine.Pump(SdkEditor.GetContentManager().RequestContentList()).Error);

			var restarted = new ContentManagerEditor();
			Assert.Equal("notes.txt", restarted.GetContentList().Single().Identifier);

			// A saved list of "null" gives an empty list, and clearing such a manager is expected
			// not to throw.
			File.WriteAllText(Path.Combine(Path.GetTempPath(), "content_list"), "null");
			var unparsable = new ContentManagerEditor();
			Assert.Empty(unparsable.GetContentList());
			unparsable.ClearCache();
		}

		[Fact]
		public void DownloadsEachTypeAndReadsItBackFromTheCache() {
			var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text", "data.bin", "binary", "logo.png", "texture", "level.bundle", "bundle");
			Engine.Pump(manager.RequestContentList());
			var expected = manager.GetContentList().Select(c => "bytes of " + c.Identifier + " at 2026-11-02T10:00:00").ToArray();
			var notes = manager.GetContentById("notes.txt");
			var data = manager.GetContentById("data.bin");
			var logo = manager.GetContentById("logo.png");
			var level = manager.GetContentById("level.bundle");

			var text = Engine.Pump(notes.DownloadAsText());
			var binary = Engine.Pump(data.DownloadAsBinary());
			var texture = Engine.Pump(logo.DownloadAsTexture());
			var bundle = Engine.Pump(level.DownloadAsBundle());
			using (text.Result) using (binary.Result) {
				Assert.Equal(expected, new[] { text.Result.ReadToEnd(), Text(binary.Result.ReadBytes(100)),
					Text(texture.Result.LoadedBytes), Text(bundle.Result.LoadedBytes) });
			}
			// Each download's progress reaches 1 by the time it finishes.
			Assert.Equal(new[] { 1f, 1f, 1f, 1f }, new[] { text.Progress, binary.Progress, texture.Progress, bundle.Progress });
			// A downloaded file's last write time is set to its item's update time.
			Assert.All(manager.GetContentList(), c => Assert.Equal(c.Updated, File.GetLastWriteTimeUtc(c.FilePath)));

			using (var textReader = Engine.Pump(notes.ReadTextFromCache()).Result)
			using (var binaryReader = Engine.Pump(data.ReadBinaryFromCache()).Result) {
				Assert.Equal(expected, new[] { textReader.ReadToEnd(), Text(binaryReader.ReadBytes(100)),
					Text(Engine.Pump(logo.ReadTextureFromCache()).Result.LoadedBytes),
					Text(Engine.Pump(level.ReadBundleFromCache()).Result.LoadedBytes) });
			}
		}

		[Fact]
		public void ReadingWhatIsNotInTheCacheFails() {
			// "../escape" is a title that leaves the cache directory; FilePath is expected to
			// throw for it.
			var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text", "logo.png", "texture", "../escape", "text");
			Engine.Pump(manager.RequestContentList());

			// Nothing has been downloaded, so a text read fails with "File not found"; the texture
			// read fails too, with no fixed error text.
			Assert.Equal("File not found", Engine.Pump(manager.GetContentById("notes.txt").ReadTextFromCache()).Error);
			var texture = Engine.Pump(manager.GetContentById("logo.png").ReadTextureFromCache());
			Assert.False(texture.IsSuccessful);
			Assert.NotNull(texture.Error);
			Assert.Throws<InvalidOperationException>(() => manager.GetContentById("../escape").FilePath);
		}

		[Fact]
		public void ACachedCopyIsCurrentUntilTheServerHasANewerOneInAZoneWestOfUtc() {
			// Runs where local time is behind UTC, so local and UTC readings of the same stamp
			// differ by hours; clearing cached zone data makes TimeZoneInfo.Local pick up TZ, and
			// the finally block restores both.
			var zone = Environment.GetEnvironmentVariable("TZ");
			Environment.SetEnvironmentVariable("TZ", "America/New_York");
			TimeZoneInfo.ClearCachedData();
			try {
				var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text");
				Engine.Pump(manager.RequestContentList());
				Engine.Pump(manager.GetContentById("notes.txt").DownloadAsText()).Result.Dispose();
				using (var again = Engine.Pump(manager.GetContentById("notes.txt").DownloadAsText()).Result) {
					Assert.Equal("bytes of notes.txt at 2026-11-02T10:00:00", again.ReadToEnd());
				}
				// The second download is served from the cache, so the file is fetched only once.
				Assert.Equal(1, _server.Hits("/files/notes.txt"));

				// 12:00 at +01:00 is 11:00 UTC, an hour later than the cached copy's 10:00, so the
				// next download fetches the newer body.
				Engine.Pump(Serve("2026-11-02T12:00:00+01:00", "notes.txt", "text").RequestContentList());
				Assert.Equal(new DateTime(2026, 11, 2, 11, 0, 0, DateTimeKind.Utc), manager.GetContentById("notes.txt").Updated);
				using (var newer = Engine.Pump(manager.GetContentById("notes.txt").DownloadAsText()).Result) {
					Assert.Equal("bytes of notes.txt at 2026-11-02T12:00:00+01:00", newer.ReadToEnd());
				}
			} finally {
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void AFailedDownloadFinishesOnTheMainLoop() {
			var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text");
			Engine.Pump(manager.RequestContentList());
			// With a 404 the download fails, but only once frames are pumped: after 500 ms without
			// them the task is still open.
			_server.Answer("/files/notes.txt", "gone", 404);

			var task = manager.GetContentById("notes.txt").DownloadAsText();
			Thread.Sleep(500);
			Assert.False(task.IsFinished);
			Assert.Contains("404", Engine.Pump(task).Error);
		}

		[Fact]
		public void ACachedFileThatCannotBeOpenedFailsTheTask() {
			var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text");
			Engine.Pump(manager.RequestContentList());
			var notes = manager.GetContentById("notes.txt");
			Engine.Pump(notes.DownloadAsText()).Result.Dispose();

			// FileShare.None keeps every other open from succeeding; the copy is already current,
			// so the downloads go to the cache file and fail with "Can't load file", and the cache
			// reads fail as well.
			using (new FileStream(notes.FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
				Assert.Contains("Can't load file", Engine.Pump(notes.DownloadAsText()).Error);
				Assert.Contains("Can't load file", Engine.Pump(notes.DownloadAsBinary()).Error);
				Assert.False(Engine.Pump(notes.ReadTextFromCache()).IsSuccessful);
				Assert.False(Engine.Pump(notes.ReadBinaryFromCache()).IsSuccessful);
			}
		}

		[Fact]
		public void ADownloadCutShortKeepsTheCachedCopy() {
			var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text");
			Engine.Pump(manager.RequestContentList());
			Engine.Pump(manager.GetContentById("notes.txt").DownloadAsText()).Result.Dispose();
			// A newer list makes the next download go to the server, where the response is cut
			// off.
			Engine.Pump(Serve("2026-11-02T11:00:00", "notes.txt", "text").RequestContentList());
			_server.CutShort("/files/notes.txt");

			Assert.False(Engine.Pump(manager.GetContentById("notes.txt").DownloadAsText()).IsSuccessful);
			// The failed download leaves the earlier copy in place and readable, with its old
			// body.
			using (var cached = Engine.Pump(manager.GetContentById("notes.txt").ReadTextFromCache()).Result) {
				Assert.Equal("bytes of notes.txt at 2026-11-02T10:00:00", cached.ReadToEnd());
			}
		}

		[Fact]
		public void ClearCacheEmptiesTheListAndTheCacheDirectory() {
			var manager = Serve("2026-11-02T10:00:00", "notes.txt", "text");
			Engine.Pump(manager.RequestContentList());
			Engine.Pump(manager.GetContentById("notes.txt").DownloadAsText()).Result.Dispose();

			var handedOut = manager.GetContentList();
			manager.ClearCache();
			// The list handed out before clearing keeps its item, so GetContentList's result is
			// not a live view.
			Assert.Single(handedOut);
			Assert.Empty(manager.GetContentList());
			// The cache directory is emptied but kept: GetFileSystemEntries would throw if it were
			// gone.
			Assert.Empty(Directory.GetFileSystemEntries(Content.CacheDir));
		}
	}
}
