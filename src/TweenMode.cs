/// <summary>
/// What a BaseTween does when it reaches an end: Once stops there, Loop jumps back to the start and
/// keeps going, PingPong turns around and plays back toward the other end.
/// </summary>
public enum TweenMode
{
	Once,
	Loop,
	PingPong,
}
