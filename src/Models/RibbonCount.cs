/*
 * Pairs a ribbon image file name with its count.
 */
namespace BrimeVik.Models;

public record RibbonCount(string ImageSource, int Count);
