/*
 * Names the four results a capture can report, from Ignored to SkippedDuplicate.
 */
namespace Clipborder.Core.Pipeline;

public enum CaptureOutcome { Ignored, Added, MovedToTop, SkippedDuplicate }
