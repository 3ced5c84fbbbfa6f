/// <summary>
/// Declares the shared enums for game state, popups, tools, board cell status, directions and
/// results, plus a struct of four unsigned integers.
/// </summary>
internal struct ABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}

public enum ADCVideoZoneType
{
    None = 0,
    Interstitial = 1,
    V4VC = 2,
}

internal enum Dir
{
    Middle,
    Left,
    Right,
    Up,
    Down,
}

public enum FinalType
{
    GameClear,
    TimeUp,
}

internal enum GameState
{
    Idle,
    Play,
    Pause,
    End,
}

public enum GameType
{
    Time,
    Classic,
}

internal enum Popup
{
    None = -1,
    Board = 0,
    Pause = 1,
    Purchase = 2,
    Shuffle = 3,
    ShowPair = 4,
    AddTime = 5,
}

internal enum SettingBtn
{
    Normal,
    Flower,
}

internal enum Status
{
    Fixed,
    Animal,
    Empty,
}

/// <summary>
/// The order Shuffle, ShowPair, AddTime is cast to int by StoreCtrl to index
/// GameController.TOOL_PRICE and the store's price labels.
/// </summary>
internal enum ToolType
{
    Shuffle,
    ShowPair,
    AddTime,
}
