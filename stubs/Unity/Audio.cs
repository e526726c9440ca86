// Stand-in for the Unity engine (UnityEngine.AudioSource): the game plays its sounds through Wwise, and the
// mod only finds and removes these; not the engine.
namespace UnityEngine
{
    public class AudioBehaviour : Behaviour { }

    public sealed class AudioSource : AudioBehaviour { }
}
