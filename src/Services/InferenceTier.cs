/*
 * Three-level enum; Optimal is 0, so an unset field reads as Optimal.
 */
namespace BrimeVik.Services;

public enum InferenceTier { Optimal, Moderate, Slow }
