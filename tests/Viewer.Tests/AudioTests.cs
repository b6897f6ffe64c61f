/*
 * Exercises the viewer's audio through the Play harness, which runs scripted commands (call, wait,
 * slide, click, type, show) against the scene and returns what show prints. Each test starts a new
 * Play, writes any WAV files it needs with Wav before a command names them, and then checks the
 * voice, SE and BGM players of AudioManager.Instance, the loader's event, or the UI lists that the
 * commands fill. "wait" advances the clock the players run on, so the timing checks give the
 * elapsed time in seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    public class AudioTests
    {
        // Data/audio (bgm.mp3, sub/se.ogg, made with espeak-ng and sox) and voice.wav, a 1 s tone.
        static string AudioData()
        {
            // voice.wav is written again on every call, so calling AudioData a second time still
            // leaves the same 1 s tone.
            var dir = Play.Data("audio");
            Wav(Path.Combine(dir, "voice.wav"), 1f);
            return dir;
        }

        /// <summary>
        /// The parent folder is created first so that a file in a new subfolder such as hero, or
        /// one with no extension such as door, can be written; WriteAllBytes replaces any existing
        /// file.
        /// </summary>
        static void Wav(string path, float seconds)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Play.Wav(seconds));
        }

        /// <summary>
        /// The property is evaluated on each access, so it always reads whatever instance
        /// AudioManager.Instance holds at that moment.
        /// </summary>
        static AudioManager Audio => AudioManager.Instance;

        [Fact]
        public void PlaysVoiceSeAndBgmFilesByTheClockWithCacheAndVolumes()
        {
            var play = new Play();
            var dir = AudioData();
            // A clip's name is its file name without the extension plus the channel, so voice.wav
            // played as a voice becomes "voice_Voice".
            play.Run($"call AudioManager AudioManager.PlayVoiceFromFile {dir}/voice.wav 0",
                $"call AudioManager AudioManager.PlaySEFromFile {dir}/sub/se.ogg",
                $"call AudioManager AudioManager.PlayBGMFromFile {dir}/bgm.mp3");
            Assert.Equal("voice_Voice", Audio.VoicePlayer.clip.name);
            Assert.Equal(1f, Audio.VoicePlayer.clip.length, 3);
            Assert.Equal("se_SE", Audio.SEPlayer.clip.name);
            Assert.Equal("bgm_BGM", Audio.BGMPlayer.clip.name);
            // BGM is checked for looping rather than for playing, since looping is what keeps it
            // going after the other two end.
            Assert.True(Audio.VoicePlayer.isPlaying && Audio.SEPlayer.isPlaying && Audio.BGMPlayer.loop);

            play.Run("wait 0.5");
            Assert.InRange(Audio.VoicePlayer.time, 0.5f, 0.7f);
            var bgm = Audio.BGMPlayer.clip;
            // Playing the file that is already loaded returns the clip's length and reuses the
            // same clip object, which Assert.Same checks by reference.
            Assert.Equal(bgm.length, Audio.PlayBGMFromFile($"{dir}/bgm.mp3"));
            Assert.Same(bgm, Audio.BGMPlayer.clip);

            // At 1.5 s in, the 1 s voice and the 0.605 s SE have ended, while the looping BGM is
            // still playing.
            play.Run("wait 1", "slide Volumes/BGM 0.5", "slide Volumes/Voice 0");
            Assert.False(Audio.VoicePlayer.isPlaying);
            Assert.False(Audio.SEPlayer.isPlaying);
            Assert.True(Audio.BGMPlayer.isPlaying);
            Assert.Equal(0.5f, Audio.BGMPlayer.volume);
            Assert.Equal(0f, Audio.VoicePlayer.volume);
            Assert.Contains("BGMText \"BGM: 0.5\"", play.Run("show Volumes"));
        }

        [Fact]
        public void VoiceInterruptsOnlyAnEndedVoiceOrALowerPriority()
        {
            var play = new Play();
            var dir = AudioData();
            Wav($"{dir}/other.wav", 0.5f);
            // Both calls use priority 1. The second arrives while the 1 s voice is still playing
            // and leaves it in place.
            play.Run($"call AudioManager AudioManager.PlayVoiceFromFile {dir}/voice.wav 1",
                $"call AudioManager AudioManager.PlayVoiceFromFile {dir}/other.wav 1");
            Assert.Equal("voice_Voice", Audio.VoicePlayer.clip.name);

            // A refused request returns -1 rather than a length.
            Assert.Equal(-1f, Audio.PlayVoiceFromFile($"{dir}/other.wav", 1));
            Assert.Equal("voice_Voice", Audio.VoicePlayer.clip.name);
            // Priority 2 is above the current voice's 1, so other.wav replaces it and its 0.5 s
            // length is returned.
            Assert.Equal(0.5f, Audio.PlayVoiceFromFile($"{dir}/other.wav", 2), 3);
            Assert.Equal("other_Voice", Audio.VoicePlayer.clip.name);

            // After 0.6 s the 0.5 s voice has ended, so even priority 0 plays.
            play.Run("wait 0.6");
            Assert.Equal(1f, Audio.PlayVoiceFromFile($"{dir}/voice.wav", 0), 3);
            Assert.True(Audio.VoicePlayer.isPlaying);
        }

        [Fact]
        public void LoadedFileReachesEveryListenerOfTheLoader()
        {
            // A listener that subscribes before AudioManager starts, as a component's OnEnable in
            // the scene does.
            Engine.Reset();
            Scene.Build();
            int heard = 0;
            MusicLoader.Instance.OnMusicFileLoaded += () => heard++;
            var session = new Session(TextWriter.Null);
            session.RunFrames(0);
            session.Execute($"call AudioManager AudioManager.PlayVoiceFromFile {AudioData()}/voice.wav 0");
            // A count of exactly 1 shows that the early handler stayed attached and fired once for
            // the one loaded file.
            Assert.Equal(1, heard);
            Assert.True(Audio.VoicePlayer.isPlaying);
        }

        [Fact]
        public void LoaderFindsAMissingFileByItsNameAndRenamesByTheHeader()
        {
            var play = new Play();
            var dir = Path.Combine(AudioData(), "hero");
            // A request for hero.wav finds hero.ogg, not a file of a folder whose name holds "hero".
            Wav($"{dir}/a.wav", 0.25f);
            // Because hero.ogg is a copy of se.ogg, its 0.605 s length sets it apart from the 0.25
            // s a.wav in the same folder.
            File.Copy($"{dir}/../sub/se.ogg", $"{dir}/hero.ogg");
            play.Run($"call AudioManager AudioManager.PlayVoiceFromFile {dir}/hero.wav 0");
            Assert.Equal("hero_Voice", Audio.VoicePlayer.clip.name);
            // This length can only come from hero.ogg, so the request for the missing hero.wav was
            // matched by file name.
            Assert.Equal(0.605f, Audio.VoicePlayer.clip.length, 3);

            // A WAV file without an extension is renamed .wav and played.
            Wav($"{dir}/door", 0.25f);
            play.Run($"call AudioManager AudioManager.PlaySEFromFile {dir}/door");
            Assert.Equal("door_SE", Audio.SEPlayer.clip?.name);
            Assert.True(File.Exists($"{dir}/door.wav"));
        }

        [Fact]
        public void ResourceVoicePlayedAgainEndsOnce()
        {
            var play = new Play();
            int ended = 0;
            // The listener is added before either play, so it counts every end the two plays could
            // raise.
            Audio.VoiceEndAction.AddListener(() => ended++);
            // Field2 lasts 2 s; the second call cuts the first one off.
            play.Run("call AudioManager AudioManager.PlayVoice bgm/Field2", "wait 0.5",
                "call AudioManager AudioManager.PlayVoice bgm/Field2", "wait 2.5");
            Assert.False(Audio.VoicePlayer.isPlaying);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void WaveformDrawsThePlayingVoice()
        {
            var play = new Play();
            var dir = AudioData();
            play.Run($"call AudioManager AudioManager.PlayVoiceFromFile {dir}/voice.wav 0", "wait 0.5");
            // Yellow pixels in the waveform's sprite texture, half a second into the voice, show
            // that the playing clip was drawn.
            var texture = Session.Find("Waveform").GetComponent<Image>().sprite.texture;
            Assert.Contains(Color.yellow, texture.GetPixels());
        }

        [Fact]
        public void MusicBrowserListsTheFolderTreeAndPlaysTheClickedCell()
        {
            var play = new Play();
            var dir = AudioData();
            // OnScanMusic is called with NFD_OKAY, the folder and null. The cells then list voice
            // and bgm from the folder itself and se from its sub folder.
            var shown = play.Run($"call MusicMgr MusicMgr.OnScanMusic NFD_OKAY {dir} null", "show MusicBrowser");
            Assert.Contains("Cell0 [button]\n        Title \"voice\"", shown);
            Assert.Contains("Title \"bgm\"", shown);
            Assert.Contains("Title \"se\"", shown);

            // Cell1 is bgm. A clicked cell plays on the voice player, which is why the clip is
            // named "bgm_Voice". The highlight moves to that cell alone.
            play.Run("click Grid/Content/Cell1");
            Assert.Equal("bgm_Voice", Audio.VoicePlayer.clip.name);
            Assert.True(Audio.VoicePlayer.isPlaying);
            Assert.Contains("HighLight", play.Run("show Grid/Content/Cell1"));
            Assert.DoesNotContain("HighLight", play.Run("show Grid/Content/Cell0"));
        }

        [Fact]
        public void VoiceAndDialogueItemsForTheActionMaker()
        {
            var play = new Play();
            if (ActionMaker.Instance == null)
                new GameObject("ActionMaker").AddComponent<ActionMaker>().enabled = false;
            var dir = AudioData();
            // Cell2 in the browser is se, so clicking its Add button appends sub/se.ogg after the
            // files that were added when voice.wav was chosen.
            play.Run($"call VoiceList ListUIUtil.OnSelectBGMPath NFD_OKAY {dir}/voice.wav null",
                "type DialogueInput \"Hello there\"",
                $"call MusicMgr MusicMgr.OnScanMusic NFD_OKAY {dir} null",
                "click Cell2/Add");
            // The folder's own files (not its subfolder's), then the cell's file; the typed text.
            var voices = Items("VoiceList");
            Assert.Equal(new[] { "bgm", "voice", "se" }, voices.Select(i => i.text));
            Assert.All(voices, i => Assert.Equal(ItemType.VOICE, i.info.ItemType));
            // An item's shortInfo[0] holds the file's full path, here inside the sub folder.
            Assert.Equal(Path.Combine(dir, "sub", "se.ogg"), voices[2].info.shortInfo[0]);
            var dialogue = Assert.Single(Items("DialogueList"));
            Assert.Equal(("Hello there", ItemType.DIALOGUE), (dialogue.text, dialogue.info.ItemType));
        }

        /// <summary>
        /// Children are read in their sibling order, which is the list's order. Each one pairs its
        /// ItemBase's ItemInfo with the text of the first Text found under it.
        /// </summary>
        static List<(ItemInfo info, string text)> Items(string list)
            => Session.Find(list + "/Content").transform.Cast<Transform>()
                .Select(t => (t.GetComponent<ItemBase>().ItemInfo, t.GetComponentInChildren<Text>().text)).ToList();

        [Fact]
        public void CaptionFadesAndLogEntriesDropAfterTheirTime()
        {
            var play = new Play();
            var dialogue = Session.Find("Dialogue").GetComponent<Text>();
            play.Run("call LogMgr LogMgr.ShowDialogue \"Hello there\"",
                "call LogMgr LogMgr.CreateLogListUI \"Role data saved\"");
            Assert.Equal("Hello there", dialogue.text);
            Assert.Equal(1f, dialogue.color.a);
            Assert.Contains("Text \"Role data saved\"", play.Run("show LogList"));

            play.Run("wait 2");
            // Two seconds in, the caption is partway through its fade. By 3 s it is fully
            // transparent, and by 12 s the log entry has been removed.
            Assert.InRange(dialogue.color.a, 0.2f, 0.8f);
            play.Run("wait 1");
            Assert.Equal(0f, dialogue.color.a);
            play.Run("wait 9");
            Assert.DoesNotContain("Role data saved", play.Run("show LogList"));
        }

        [Fact]
        public void CaptionWaitsForThePlayingVoiceAtHalfVolume()
        {
            var play = new Play();
            var dir = AudioData();
            var dialogue = Session.Find("Dialogue").GetComponent<Text>();
            play.Run($"call AudioManager AudioManager.PlayVoiceFromFile {dir}/voice.wav 0",
                "call LogMgr LogMgr.ShowDialogue \"Hello\"", "wait 1.5");
            // At 1.5 s, after the 1 s voice started, the voice player's volume reads 0.5.
            Assert.Equal(0.5f, Audio.VoicePlayer.volume);
            play.Run("wait 1");
            // At 2.5 s the caption is still fully opaque and it reaches 0 by 4 s. With no voice it
            // had already faded out by 3 s, so here the fade is held back while the voice plays.
            Assert.Equal(1f, dialogue.color.a);
            play.Run("wait 1.5");
            Assert.Equal(0f, dialogue.color.a);
        }
    }
}
