/*
 * Outcomes of adding a color: added, duplicate, missing palette, or full palette.
 */
namespace ZenvaZa.Core.Colors;

public enum AddColorResult { Added, AlreadyPresent, NotFound, LimitReached }
