using System;

/// <summary>
/// A named sound: every layer plays together, each with a random clip of its own.
/// </summary>
[Serializable]
public class Sound
{
    public string name;
    public SoundLayer[] layers;
}
