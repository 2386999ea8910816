/// <summary>
/// 0 to 7 are the typing sounds and 11 to 13 the pickup sounds: AudioManager and MainGameAudio
/// pick them by range.
/// </summary>
public enum SFX
{
    Typing0 = 0,
    Typing1 = 1,
    Typing2 = 2,
    Typing3 = 3,
    Typing4 = 4,
    Typing5 = 5,
    Typing6 = 6,
    Typing7 = 7,
    EpicSwoosh = 8,
    Pickup0 = 11,
    Pickup1 = 12,
    Pickup2 = 13
}
