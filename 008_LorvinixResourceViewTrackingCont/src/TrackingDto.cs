/*
 * Plain data containers with no logic, nesting sources (a user and app, with an optional user
 * agent) that hold resources (id and version) that hold timed segments (offset and length).
 */
using System;
using System.Collections.ObjectModel;

namespace Lorvinix.ResourceViewTracking.Contracts;

public sealed class TrackedSourcesDto
{
  /// <summary>
  /// The default! initializer leaves this null until assigned and silences nullable warnings, like
  /// the other non-nullable members here.
  /// </summary>
  public ReadOnlyCollection<TrackedSourceDto> Sources { get; set; } = default!;
}

public sealed class TrackedSegmentDto
{
  public int Offset { get; set; }
  public int Length { get; set; }
  public DateTimeOffset DateTimeOffset { get; set; }
}

public sealed class TrackedResourceDto
{
  public string Id { get; set; } = default!;
  public string Version { get; set; } = default!;
  public ReadOnlyCollection<TrackedSegmentDto> Segments { get; set; } = default!;
}

public sealed class TrackedSourceDto
{
  public string UserId { get; set; } = default!;
  public string DevApp { get; set; } = default!;
  /// <summary>
  /// The only member declared nullable, so it may be left unset.
  /// </summary>
  public string? UserAgent { get; set; }
  public ReadOnlyCollection<TrackedResourceDto> Resources { get; set; } = default!;
}
