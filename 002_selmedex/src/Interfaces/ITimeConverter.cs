/*
 * Two-way conversion between the time types T and U.
 */
namespace Selmedex.Interfaces
{
    public interface ITimeConverter<T, U>
    {
        U ConvertFrom(T convertedTime);
        T ConvertTo(U dt);
    }
}
