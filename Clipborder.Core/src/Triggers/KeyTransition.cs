/*
 * Distinguishes a key being pressed (Down) from being released (Up).
 */
namespace Clipborder.Core.Triggers;

public enum KeyTransition { Down, Up }
