namespace Spatialization {

// Indicates how the spatialization is done
public enum AudioPosition
{
	// Forward audio means no LR spatialization
	Forward,
	// There's LR spatialization, plus negative displacement of component in time
	Negative,
	// There's LR spatialization, plus positive displacement of component in time
	Positive
}
}
