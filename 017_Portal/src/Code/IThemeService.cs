/*
 * Contract exposing the current theme configuration through a single read-only property.
 */
using Brarebex.Text;

namespace Portal.Code
{
    public interface IThemeService
    {
        IThemeConfiguration Theme { get; }
    }
}
