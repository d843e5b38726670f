// The playable characters, in the order of CharacterManager's character names.
public enum eAvatar
{
    Miderel = 0,
    Ronaldo = 1,
    Monkey = 2,
    MonkeyKing = Monkey
}
