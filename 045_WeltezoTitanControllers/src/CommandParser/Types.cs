/*
 * Declares the enumerations the command parser shares: which end point of a fixture range is
 * meant, where a selection came from, and every token kind the parser works with. No member is
 * given an explicit value, so each takes its position counted from zero, and inserting or
 * reordering members shifts the numbers of all later ones.
 */
using System;
using System.Text.RegularExpressions;

namespace Weltezo.Titan.Controllers.CommandParser
{
    public enum FixtureRangeEndStop
    {
        /// <summary>
        /// Unused is the zero value, so an unset field of this type reads as Unused.
        /// </summary>
        Unused,
        Single,
        // The indexed end range point of the range
        Index,
        // The first end range point of the range
        First,
        // The last end range point of the range
        Last
    }


    public enum SelectionSource
    {
        None,
        UserNumberRange,
        CurrentSelection,
        HandleRange,
        DmxRange
    }


    public enum TokenType
    {
        /// <summary>
        /// _NONE_ is zero and so the default of an unset token type.
        /// </summary>
        _NONE_,
        _UNDETERMINED_,

        //Generic Entities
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
        CueSourceAndDestination,// Command defaults
        PlaybackCueSourceAndDestination, // Playback default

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

        //Command Keywords
        Start,

        /// <summary>
        /// From here on come the upper-case keyword and symbol tokens, kept apart from the composed
        /// entity tokens above.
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
        ATD,
        ATE,
        ATL,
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

        //Symbols
        SEMICOLON,
        /// <summary>
        /// SLASH differs from the entity token Slash only in case, yet the two are distinct values.
        /// </summary>
        SLASH
    }
}
