/// <summary>
/// Three clock positions for sampling, numbered 0 to 2 in order.
/// </summary>
enum SamplingPoint : int {
	NINEOCLOCK = 0,
	TWELVEOCLOCK = 1,
	THREEOCLOCK = 2
}
