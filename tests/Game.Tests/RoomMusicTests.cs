/*
 * Checks music that follows the player between rooms, with trigger messages sent by hand. The
 * first fact pairs an MMSMPlaylistManagerExtended and a two-song playlist with four rooms, each
 * holding a RoomMusicTrigger whose song index and optional playlist are set by reflection. It then
 * moves the player collider in and out of rooms and checks the playing source, looping,
 * crossfades, play counts and recovery after Stop. The second fact pairs an AudioSoundManager with
 * two teleporters and checks that the clip follows the first active teleporter. _player holds the
 * collider that both facts pass as the trigger argument.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RoomMusicTests : GameTest
    {
        private Collider2D _player;

        /// <summary>
        /// Creates a silent mono 44100 Hz clip of seconds * 44100 samples, truncated to int; 60 s
        /// gives 2,646,000 samples. The lengths matter: a 35 s wait outlasts the 30 s cave song,
        /// while a 19 s wait does not reach the end of the 20 s shop song.
        /// </summary>
        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

        private Collider2D BuildPlayer()
        {
            var playerGo = new GameObject("Player") { tag = "Player" };
            var character = playerGo.AddComponent<Character>();
            character.CharacterType = Character.CharacterTypes.Player;
            return playerGo.AddComponent<BoxCollider2D>();
        }

        /// <summary>
        /// songIndex indexes the playlist the room plays. Rooms built with a null playlist are
        /// expected to play from the manager's current playlist; a non-null playlist replaces the
        /// manager's.
        /// </summary>
        private static RoomMusicTrigger BuildRoom(string name, int songIndex, MMSMPlaylist playlist = null)
        {
            var go = new GameObject(name);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Room>();
            var trigger = go.AddComponent<RoomMusicTrigger>();
            Engine.SetField(trigger, "songIndex", songIndex);
            Engine.SetField(trigger, "playlist", playlist);
            return trigger;
        }

        [Fact]
        public void EachRoomCrossfadesToItsSongLoopsItAndRestoresItWhenALoadStopsTheMusic()
        {
            var town = Clip("Town", 60f);
            var cave = Clip("Cave", 30f);
            var shop = Clip("Shop", 20f);
            // In this playlist index 0 is Town and index 1 is Cave, so the room asking for index 5
            // is out of range.
            var stage = Engine.CreateAsset<MMSMPlaylist>(p => p.Songs = new List<MMSMSong>
            {
                new MMSMSong { Name = "Town", Clip = town },
                new MMSMSong { Name = "Cave", Clip = cave }
            });
            var shopList = Engine.CreateAsset<MMSMPlaylist>(p => p.Songs = new List<MMSMSong> { new MMSMSong { Name = "Shop", Clip = shop } });
            MMSMPlaylistManagerExtended manager = null;
            RoomMusicTrigger street = null, mine = null, store = null, broken = null;
            Engine.Build(() =>
            {
                new GameObject("SoundManager").AddComponent<MMSoundManager>();
                manager = new GameObject("Playlist").AddComponent<MMSMPlaylistManagerExtended>();
                manager.Playlist = stage;
                _player = BuildPlayer();
                street = BuildRoom("Street", 0);
                mine = BuildRoom("Mine", 1);
                store = BuildRoom("Store", 0, shopList);
                broken = BuildRoom("Broken", 5);
            });
            // One step runs start-up before the first trigger message.
            Engine.Step();

            Engine.Send(street.gameObject, "OnTriggerEnter2D", _player);
            AudioSource streetSource = manager.CurrentAudioSource;
            Assert.Same(town, streetSource.clip);
            Assert.True(streetSource.isPlaying && streetSource.loop);
            Assert.Equal("Town", manager.CurrentSongName);

            // Coming back into the room while its song plays does not restart it; a song index the playlist lacks changes nothing.
            Engine.Send(street.gameObject, "OnTriggerExit2D", _player);
            Engine.Send(street.gameObject, "OnTriggerEnter2D", _player);
            // It is the same AudioSource instance both times, so the song was not restarted.
            Assert.Same(streetSource, manager.CurrentAudioSource);
            Engine.Send(broken.gameObject, "OnTriggerEnter2D", _player);
            Assert.Same(streetSource, manager.CurrentAudioSource);
            Assert.Contains(Engine.Logs, l => l.Contains("Song index 5 is invalid"));

            // Another room: the old song fades out and is freed, the new one loops natively past its end.
            Engine.Send(street.gameObject, "OnTriggerExit2D", _player);
            Engine.Send(mine.gameObject, "OnTriggerEnter2D", _player);
            Engine.Step();
            // This uses Assert.True(x == null) rather than Assert.Null because a destroyed Unity
            // object equals null only through UnityEngine.Object's overloaded operator.
            Assert.True(streetSource == null);
            AudioSource mineSource = manager.CurrentAudioSource;
            Assert.Same(cave, mineSource.clip);
            // One step after the switch, the new source already plays at full volume.
            Assert.Equal(1f, mineSource.volume);
            // The 35 s wait is 5 s past the end of the 30 s clip. The same source, still playing,
            // with a PlayCount still at 1, is what shows the clip looped rather than restarted.
            Engine.RunSeconds(35f);
            Assert.Same(mineSource, manager.CurrentAudioSource);
            Assert.True(mineSource.isPlaying);
            Assert.Equal(1, stage.Songs[1].PlayCount);

            // A load flow stops the music just after entering: the room's check puts its song back.
            Engine.Send(mine.gameObject, "OnTriggerExit2D", _player);
            Engine.Send(mine.gameObject, "OnTriggerEnter2D", _player);
            manager.Stop();
            Engine.RunSeconds(0.6f);
            Assert.Same(cave, manager.CurrentAudioSource.clip);
            Assert.True(manager.CurrentAudioSource.isPlaying);
            // Once the player has left, the room no longer restarts its song.
            Engine.Send(mine.gameObject, "OnTriggerExit2D", _player);
            manager.Stop();
            Engine.RunSeconds(2f);
            Assert.Null(manager.CurrentAudioSource);

            // A room with its own playlist switches the manager to it; with crossfade looping the song
            // starts again on a fresh source just before it ends.
            manager.CrossfadeLoop = true;
            Engine.Send(store.gameObject, "OnTriggerEnter2D", _player);
            Assert.Same(shopList, manager.Playlist);
            AudioSource shopSource = manager.CurrentAudioSource;
            Assert.Same(shop, shopSource.clip);
            // loop is false on this source. 19 s is one second short of the 20 s clip, yet a
            // different source already plays it and PlayCount has reached 2.
            Assert.False(shopSource.loop);
            Engine.RunSeconds(19f);
            Assert.NotSame(shopSource, manager.CurrentAudioSource);
            Assert.Same(shop, manager.CurrentAudioSource.clip);
            Assert.Equal(2, shopList.Songs[0].PlayCount);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AudioSoundManagerPlaysTheClipOfTheFirstActiveTeleporterAndRestartsItWhenItEnds()
        {
            var outside = Clip("Outside", 5f);
            var inside = Clip("Inside", 5f);
            Teleporter door = null, stairs = null;
            AudioSource source = null;
            Engine.Build(() =>
            {
                _player = BuildPlayer();
                door = new GameObject("Door").AddComponent<Teleporter>();
                door.gameObject.AddComponent<BoxCollider2D>();
                stairs = new GameObject("Stairs").AddComponent<Teleporter>();
                stairs.gameObject.AddComponent<BoxCollider2D>();
                var go = new GameObject("Ambience");
                source = go.AddComponent<AudioSource>();
                var manager = go.AddComponent<AudioSoundManager>();
                // The clips and teleporters are matched by index: the door with the outside clip
                // and the stairs with the inside clip.
                Engine.SetField(manager, "audioClips", new[] { outside, inside });
                Engine.SetField(manager, "teleporters", new[] { door, stairs });
            });
            Engine.RunFrames(2);
            // With no teleporter entered, no clip has been assigned yet.
            Assert.Null(source.clip);

            Engine.Send(stairs.gameObject, "OnTriggerEnter2D", _player);
            Engine.Step();
            Assert.Same(inside, source.clip);
            Assert.True(source.isPlaying);

            // The clip ends and plays again on the next frame.
            Engine.RunSeconds(5.1f);
            Assert.True(source.isPlaying);

            // The first teleporter in the list wins when both are active.
            Engine.Send(door.gameObject, "OnTriggerEnter2D", _player);
            Engine.Step();
            Assert.Same(outside, source.clip);
            Engine.Send(door.gameObject, "OnTriggerExit2D", _player);
            Engine.Step();
            // Once the door is left, only the stairs remain active, so their clip comes back.
            Assert.Same(inside, source.clip);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
