using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.Domain.Enums
{
    static class EnumerableExtensions
    {
        #region Constants
        #endregion Constants
        #region Methods
        #region Auxiliary
        /// <summary>
        /// Starts by yielding Current, so the caller must already have called MoveNext
        /// successfully.
        /// </summary>
        static IEnumerable<TElement> ContinueIterador<TElement>(IEnumerator<TElement> continueEnumerator)
        {
            if (continueEnumerator == null)
            {
                throw new System.ArgumentNullException(nameof(continueEnumerator));
            }

            do
            {
                yield return continueEnumerator.Current;

            } while (continueEnumerator.MoveNext());
        }

        /// <summary>
        /// Metodo que llama Metodos de Extensiones
        /// metodo para extraer el encabezado del enumerable
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="continueEnumerator"></param>
        /// <param name="countElementsBySegment"></param>
        /// <returns></returns>
        static IEnumerable<TElement> ContinueIteradorLimit<TElement>(IEnumerator<TElement> continueEnumerator, int countElementsBySegment)
        {
            if (continueEnumerator == null)
            {
                throw new System.ArgumentNullException(nameof(continueEnumerator));
            }

            var count = 1;
            do
            {
                yield return continueEnumerator.Current;

            } while (++count <= countElementsBySegment && continueEnumerator.MoveNext());
        }
        #endregion Auxiliary

        #region UC

        /// <summary>
        /// metodo que retorna un enumerable de parametros recibidos
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IEnumerable<TElement> IteratorParams<TElement>(params TElement[] parameters)
        {
            return parameters.AsEnumerable();
        }


        /// <summary>
        /// Metodo que Retorna un Enumerable de elementos incluyendo el tratado como primer elemento
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static StructureEnumerables.HeaderEnumerable<TElement> GetHeaderAndEnumerable<TElement>(this IEnumerable<TElement> source)
        {
            if (source == null)
            {
                throw new System.ArgumentNullException(nameof(source));
            }

            IEnumerator<TElement> iterator = source.GetEnumerator();

            return iterator.MoveNext() ? new StructureEnumerables.HeaderEnumerable<TElement>(iterator.Current, ContinueIterador(iterator)) : null;
        }

        /// <summary>
        /// Retorna una encapsulacion de un enumerable de tipo HeaderValue en el que Header es el Primer elemento del enumerable
        /// y Value es el elemento despues de sumar todos los elementos con el operador seleccionado (Suma, Resta, etc)
        /// </summary>
        /// <typeparam name="TSource">Tipo del elemento del enumerable que se sumara y se retornara como header</typeparam>
        /// <typeparam name="TAccumulate"></typeparam>
        /// <param name="source"></param>
        /// <param name="funcAggregateHeader"></param>
        /// <param name="seed"></param>
        /// <param name="funcAggregateValue"></param>
        /// <returns></returns>
        public static StructureEnumerables.HeaderValue<TSource, TAccumulate> AggregateHeaderAndValue<TSource, TAccumulate>(this IEnumerable<TSource> source, System.Func<TSource, TSource, TSource> funcAggregateHeader, TAccumulate seed, System.Func<TAccumulate, TSource, TAccumulate> funcAggregateValue)
        {
            var AccValue = seed;

            var Header = default(TSource);

            using IEnumerator<TSource> iterator = source.GetEnumerator();

            if (iterator.MoveNext())
            {
                Header = iterator.Current;
                AccValue = funcAggregateValue(AccValue, iterator.Current);

                while (iterator.MoveNext())
                {
                    AccValue = funcAggregateValue(AccValue, iterator.Current);
                    Header = funcAggregateHeader(Header, iterator.Current);
                }
            }

            return new StructureEnumerables.HeaderValue<TSource, TAccumulate>(Header, AccValue);
        }

        /// <summary>
        /// Una celda de exportación leída como fila de un solo elemento: su llave con el dato escrito en ella.
        /// </summary>
        public static IEnumerable<TResult> Select<TSource, TAccumulate, TResult>(this StructureEnumerables.HeaderValue<TSource, TAccumulate> cell, System.Func<StructureEnumerables.HeaderValue<TAccumulate, object>, TResult> selector)
        {
            yield return selector(new StructureEnumerables.HeaderValue<TAccumulate, object>(cell.Value, cell.Data));
        }


        /// <summary>
        /// Retorna una enumerable de tipo enumerable, se usa en la creacion de excel para segmentar los lotes de escritura en el archivo
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="countElementsBySegment"></param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<TElement>> SplitInSegments<TElement>(this IEnumerable<TElement> source, int countElementsBySegment)
        {
            using var enumerator = source.GetEnumerator();

            while (enumerator.MoveNext())
            {
                yield return ContinueIteradorLimit(enumerator, countElementsBySegment);
            }
        }

        /// <summary>
        /// Sorts, then merges duplicates and runs. Example: 1,2,2,3,7,8 gives (1,3) and (7,8);
        /// empty gives nothing.
        /// </summary>
        public static IEnumerable<StructureEnumerables.RangeConsecutiveNumber> AnalysisOfConsecutiveNumberRanges(this IEnumerable<int> source)
        {
            using var iterator = source.OrderBy(x => x).GetEnumerator();

            if (iterator.MoveNext())
            {
                int recordFirstOfRange = iterator.Current;
                int recordLastOfRange = iterator.Current;

                while (iterator.MoveNext())
                {
                    if (recordLastOfRange == iterator.Current || recordLastOfRange + 1 == iterator.Current)
                    {
                        recordLastOfRange = iterator.Current;
                    }
                    else
                    {
                        yield return new StructureEnumerables.RangeConsecutiveNumber(recordFirstOfRange, recordLastOfRange);

                        recordFirstOfRange = iterator.Current;
                        recordLastOfRange = iterator.Current;
                    }
                }

                yield return new StructureEnumerables.RangeConsecutiveNumber(recordFirstOfRange, recordLastOfRange);
            }
            else
            {
                yield break;
            }
        }

        /// <summary>
        /// Rows are padded to the longest length with default. Returns null when empty or all rows
        /// are empty.
        /// </summary>
        public static TElement[,] ToMatrix<TElement>(this IEnumerable<IEnumerable<TElement>> source)
        {
            var index = 0;

            var maxLength = 0;

            var elements = new ConcurrentStack<(int, TElement[])>(source.Select(element =>
            {
                TElement[] elementArray;

                elementArray = element is null ? default : element.ToArray();

                if (elementArray?.Length > maxLength) { maxLength = elementArray.Length; }

                // The index is taken in sequence order, and each row is written to its own index
                // whatever the pop order.
                return (index++, elementArray);
            }));
                             
            if(elements.Count > 0 && maxLength > 0)
            {
                var matrix = new TElement[elements.Count, maxLength];

                Parallel.For(fromInclusive: 0, toExclusive: matrix.GetLength(0), parallelOptions: UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor(), body: iteration =>
                {
                    if (elements.TryPop(out var element))
                    {
                        for (var M = 0; M < element.Item2?.Length && M < maxLength; M++)
                        {
                            matrix[element.Item1, M] = element.Item2 is null ? default : element.Item2[M];
                        }
                    }
                });                          

                return matrix;
            }

            return default;
        }

        public static TElement[,] ToMatrix<TElement>(this List<List<TElement>> source)
        {
            // Throws on a null row; a null source returns 0 here but then fails at source.Count.
            int maxLength = source?.Count > 0 ? source.Max(row => row.Count) : 0;

            if (source.Count > 0 && maxLength > 0)
            {
                var matrix = new TElement[source.Count, maxLength];
                

                Parallel.For(fromInclusive: 0, toExclusive: matrix.GetLength(0), parallelOptions: UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor(), body: (R) =>
                {
                    var rowList = source[R];

                    for (var Element = 0; Element < rowList.Count && Element < maxLength; Element++)
                    {
                        matrix[R, Element] = rowList[Element];
                    }
                });


                return matrix;
            }

            return default;
        }

        /// <summary>
        /// True when the value, converted to the type of the list, is one of the values given:
        /// 3.In&lt;double&gt;(1, 2, 3) is true.
        /// </summary>
        public static bool In<TElement>(this System.IConvertible value, params TElement[] values)
        {
            return values.Contains((TElement)System.Convert.ChangeType(value, typeof(TElement)));
        }

        /// <summary>
        /// The element as a sequence of one.
        /// </summary>
        public static IEnumerable<TElement> AsyieldEnumerable<TElement>(this TElement element)
        {
            yield return element;
        }

        /// <summary>
        /// Members of the flags enum that the value holds, each with the text of its Description
        /// attribute (its name when it has none), in declaration order.
        /// </summary>
        public static IEnumerable<(TEnum Member, string Description)> GetEnumMembersWithDescriptions<TEnum>(this TEnum value) where TEnum : struct, System.Enum
        {
            return System.Enum.GetValues(typeof(TEnum)).Cast<TEnum>()
                .Where(member => System.Convert.ToInt64(member) != 0 && value.HasFlag(member))
                .Select(member => (member, typeof(TEnum).GetField(member.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)
                    .Cast<System.ComponentModel.DescriptionAttribute>().FirstOrDefault()?.Description ?? member.ToString()));
        }

        /// <summary>
        /// The method as a delegate of the type of typeOfFunction (a typed null), so it can be kept
        /// in a variable.
        /// </summary>
        public static TFunc ParseFunc<TFunc>(TFunc function, TFunc typeOfFunction) where TFunc : System.Delegate
        {
            return function;
        }

        //Nota: Ultimo Recurso, No usar este recurso
        private static IEnumerable<TElement> IteratorManyParams<TElement>(params TElement[] parameters)
        {
            foreach (var paramTElement in parameters)
            {
                if (paramTElement is IEnumerable<TElement> itParam)
                {
                    foreach (var element in itParam)
                    {
                        yield return element;
                    }
                }
                else
                {

                    yield return paramTElement;
                }
            }
        }

        #endregion UC
        #endregion Methods
    }

    static class EnumExtensionsControl
    {
        /// <summary>
        /// metodo de extencion del enumerable de CONTROLEXISTENCIA que permite validar si un valor existe en el multiple enumerable
        /// </summary>
        /// <param name="bitControlExistence"></param>
        /// <param name="existenceControlNumber"></param>
        /// <returns></returns>
        public static bool ContainsBit(this UtilitiesForComercial.CCONTROLEXISTENCIA bitControlExistence, int existenceControlNumber)
        {
            var valueExistenceControlBit = (int)bitControlExistence;
            return (existenceControlNumber & valueExistenceControlBit) == valueExistenceControlBit;
        }

        /// <summary>
        /// True when the number does not carry the bit of the flag: 5 does not carry 2, 6 does.
        /// </summary>
        public static bool NotContainsBit<TEnum>(this int number, TEnum bit) where TEnum : struct, System.Enum
        {
            var valueBit = System.Convert.ToInt32(bit);
            return (number & valueBit) != valueBit;
        }
    }
}
