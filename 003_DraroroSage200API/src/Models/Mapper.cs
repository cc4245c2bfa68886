using Nelibur.ObjectMapper;

namespace Draroro.Sage200.API.Models
{
    /// <summary>
    /// Copies the like-named properties of a data model entity onto a list model (TinyMapper, as the other models map).
    /// </summary>
    public static class Mapper
    {
        public static void Copy<TSource, TTarget>(TSource source, TTarget target)
        {
            TinyMapper.Bind<TSource, TTarget>();
            TinyMapper.Map<TSource, TTarget>(source, target);
        }
    }
}
