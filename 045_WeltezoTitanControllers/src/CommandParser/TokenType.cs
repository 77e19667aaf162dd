/*
 * Token kinds used by the command parser, numbered 0 to 92 by declaration order, so inserting or
 * moving a member renumbers every member after it.
 */
namespace Weltezo.Titan.Controllers.CommandParser
{
    public enum TokenType
    {
        /// <summary>
        /// _NONE_ is 0 and is therefore the value of an uninitialised TokenType field;
        /// _UNDETERMINED_ follows as 1.
        /// </summary>
        _NONE_,
        _UNDETERMINED_,
        Number,
        Float,
        DotSeperatedInts,
        PlusMinus,
        Ipcgbes,
        WheelAts,
        Slash,
        Group,
        CurrentSelection,
        FixtureSelection,
        ChannelSet,
        GroupSet,
        ChannelOrGroupSet,
        Selection,
        Level,
        SelectIfLevel,
        SetLevel,
        PatternGroup,
        PatternDescription,
        Pattern,
        SelectIfEndRange,
        SelectIfFromZeroRange,
        SelectIfNumber,
        ShortcutAllDimmersOverZero,
        SelectIfAt,
        SelectIf,
        Playback,
        Cue,
        CueId,
        CueSet,
        CueSelection,
        CueDestination,
        CueSourceAndDestination,
        PlaybackCueSourceAndDestination,
        Copy,
        Move,
        CueSelectionPlayback,
        Update,
        Record,
        RecordUpdate,
        Delete,
        TimeRange,
        TimeValues,
        TimeParams,
        CueTimeRange,
        CueTimeValues,
        CueTimeParams,
        TimeCommand,
        CommandStream,
        Start,
        /// <summary>
        /// From WHITESPACE (52) to SEMICOLON (92) the names are upper case, following the
        /// mixed-case run that ends at Start (51).
        /// </summary>
        WHITESPACE,
        EOF,
        DIGIT,
        DOT,
        FULL,
        OFF,
        PLUS,
        MINUS,
        ALL,
        REPLACE,
        CHANNEL,
        GROUP,
        SELECTIF,
        COPY,
        MOVE,
        PLAYBACK,
        CUE,
        TIME,
        FIXTURE,
        RECORD,
        DELETE,
        UPDATE,
        RECORDUPDATE,
        ATA,
        ATB,
        ATC,
        /// <summary>
        /// The single-letter members I, P, C, G, B, E and S take the consecutive values 78 to 84.
        /// </summary>
        I,
        P,
        C,
        G,
        B,
        E,
        S,
        FX,
        THROUGH,
        AND,
        NOT,
        IN,
        AT,
        PATTERN,
        SEMICOLON
    }
}
