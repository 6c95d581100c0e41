/*
 * Drives scenes through the Play harness with scripted clicks, waits and drags, then reads live
 * AudioSource components to check pooled one-shot sounds, an ambient loop's volume envelope, the
 * jukebox track and a truck's engine clips. Each test first calls Play.Start with a scene index.
 * The Playing helper is the common probe. The waits are sized against clip lengths and the fade
 * times passed in, so changing either moves the window an assertion lands in.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Sound: pooled effects, ambient loops, the jukebox and the vehicles' sounds.
public class SoundTests
{
    /// <summary>
    /// Collects every SoundScript object whose AudioSource has the named clip and is playing.
    /// FindObjectsOfType skips inactive objects, and a stopped source fails isPlaying, so only
    /// audible instances are counted.
    /// </summary>
    static GameObject[] Playing(string clip)
    {
        return Object.FindObjectsOfType<SoundScript>().Select(s => s.gameObject)
            .Where(o => o.GetComponent<AudioSource>().clip.name == clip && o.GetComponent<AudioSource>().isPlaying).ToArray();
    }

    [Fact]
    public void ButtonSoundsComeFromThePoolAndAreHandedOutAgainOnceTheyEnd()
    {
        Play.Start(0);
        Play.Do("click Difficulty");
        GameObject first = Assert.Single(Playing("Click"));
        Assert.True(ObjectPool.Instance.PoolIsExist(Resources.Load<GameObject>("Prefab/Audio/Sound/Click")));

        Play.Do("click Easy");
        // Assert.Single with a predicate requires exactly one playing Click other than the first.
        // A click made while the first still sounds must therefore get a different object.
        GameObject second = Assert.Single(Playing("Click"), o => o != first);

        // By 1.5 s both clicks have ended. The first object is deactivated and its GameEntity
        // disabled but not destroyed, which the null checks confirm through Unity's overloaded ==.
        Play.Do("wait 1.5");
        Assert.Empty(Playing("Click"));
        Assert.False(first.activeSelf);
        Assert.False(first.GetComponent<GameEntity>().IsEnabled);
        Assert.True(first != null && second != null);

        Play.Do("click Difficulty");
        // Assert.Same compares references, so the next click must reuse the object handed back.
        Assert.Same(first, Assert.Single(Playing("Click")));
    }

    [Fact]
    public void AStoppedSoundPlaysAgainWhenThePoolHandsItOut()
    {
        Play.Start(0);
        Play.Do("click Difficulty");
        GameObject click = Assert.Single(Playing("Click"));
        // Stopping a sound early must also return its object to the pool within 0.1 s.
        click.GetComponent<SoundScript>().StopAudio();
        Play.Do("wait 0.1");
        Assert.False(click.activeSelf);

        Play.Do("click Easy", "wait 0.1");
        Assert.Same(click, Assert.Single(Playing("Click")));
    }

    [Fact]
    public void AnAmbientLoopFadesInThenOutAndIsDestroyedAfterItsDuration()
    {
        Play.Start(0);
        GameObject ambient = SoundEmitter.Instance.PlayAmbient("AshCloud", 2.0f, 0.5f, 0.5f);
        AudioSource audio = ambient.GetComponent<AudioSource>();
        float full = GameData.Instance.MasterVolume * GameData.Instance.AmbientVolume;

        // The cumulative waits put checks at 0.25, 0.75, 2.25 and 2.75 s after PlayAmbient. The
        // expected states are part fade, full volume, part fade again, and the object destroyed.
        Play.Do("wait 0.25");
        Assert.InRange(audio.volume, 0.2f * full, 0.8f * full);
        Play.Do("wait 0.5");
        Assert.Equal(full, audio.volume, 4);
        Play.Do("wait 1.5");
        Assert.InRange(audio.volume, 0.2f * full, 0.8f * full);
        Play.Do("wait 0.5");
        Assert.True(ambient == null);
    }

    [Fact]
    public void TheJukeboxPlaysTheLevelTrack()
    {
        Play.Start(3);
        OddityJukebox jukebox = OddityJukebox.Instance;
        // Scene 3's first track, index 0, is expected to be the clip named Calm and already
        // playing.
        Assert.Equal(0, jukebox.CurrentTrackIndex);
        Assert.Equal("Calm", jukebox.MusicSource.clip.name);
        Assert.True(jukebox.MusicSource.isPlaying);
    }

    [Fact]
    public void ATruckIdlesWhereItStandsThenRevsAndMovesOff()
    {
        Play.Start(3);
        Play.Do("click Truck", "click Start", "wait 1", "drag Truck -6 -2", "wait 0.2");
        EscapeTruckLogic truck = Object.FindObjectOfType<EscapeTruckLogic>();
        AudioSource engine = truck.GetComponent<AudioSource>();
        Vector3 parked = truck.transform.position;
        // At 0.2 s after the drag to (-6, -2) only the idle loop runs. After another 0.5 s exactly
        // one rev sound plays on a separate SoundScript object.
        Assert.Equal("TruckIdle", engine.clip.name);
        Assert.True(engine.isPlaying);
        Assert.Empty(Playing("NewTools/Truck/Truck_Rev"));
        Play.Do("wait 0.5");
        Assert.Single(Playing("NewTools/Truck/Truck_Rev"));

        // After Evacuate and 15 s the engine clip is TruckMove and the truck has left its parked
        // position.
        Play.Do("click Evacuate", "wait 15");
        Assert.Equal("TruckMove", engine.clip.name);
        Assert.True(engine.isPlaying);
        Assert.NotEqual(parked, truck.transform.position);
    }
}
