namespace DocSmith;

/// <summary>A word and its position, whichever engine read it.</summary>
internal readonly record struct OcrWord(string Text, double X, double Y, double W, double H);
