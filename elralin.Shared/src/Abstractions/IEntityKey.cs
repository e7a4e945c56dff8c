/*
 * Entity whose Id type is covariant, so it can be read as a wider key type.
 */
namespace elralin.Shared.Abstractions;

public interface IEntityKey<out TKey> : IEntity
{
    TKey Id { get; }
}
