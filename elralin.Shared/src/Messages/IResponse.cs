namespace elralin.Shared.Messages;

/// <summary>
/// Marks a response payload.
/// </summary>
public interface IResponse;
