// Stand-in for AutoMapper's old static Mapper API (CreateMap, DynamicMap), which no served
// version has; the mapping is handed on to Mapster.
using Mapster;

namespace AutoMapper
{
    public static class Mapper
    {
        public static void CreateMap<TSource, TDestination>()
        {
            TypeAdapterConfig<TSource, TDestination>.NewConfig();
        }

        public static TDestination DynamicMap<TSource, TDestination>(TSource source, TDestination destination)
        {
            return source.Adapt(destination);
        }
    }
}
