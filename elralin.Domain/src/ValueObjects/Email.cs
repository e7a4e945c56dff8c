namespace elralin.Domain.ValueObjects;

/// <summary>
/// Represents a validated email address as a Value Object.
/// </summary>
// Records are perfect for Value Objects: they handle equality and immutability (with 'init').
public sealed record Email
{
    private readonly string _emailAddress;
    public string Address
    {
        get => _emailAddress;
        private init => _emailAddress = value?.Trim().ToLowerInvariant();
    }

    public Email(string address) => Address = address;

    // Private Parameterless Constructor (Used by EF Core/Deserialization)
    private Email()
    {
    }

    public override string ToString() => Address;
}
