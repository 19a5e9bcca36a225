/*
 * Holds the generic shapes used to group and paginate records: a header with its elements, a
 * header–value pair, a two-level group of owner records and their sub-records, and an integer
 * range. GroupEntity.SplitRecordsOnGroupRecord drives the pagination. It asks each GroupRecord to
 * cut its sub-records into segments that fit one record's space, then packs those segments into
 * pages whose size counts one row per owner plus one per sub-record. The lazy GroupEntity and
 * GroupRecord shapes go in, and the list-based _Materialized snapshots come out, each flagged true
 * when it continues a record or entity begun on an earlier page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tablero_Comercial.Domain.Enums
{
    internal static class StructureEnumerables
    {
        /// <summary>
        /// Pairs one header with a sequence of elements; the GroupEntity constructor taking it
        /// turns each element into an owner with no sub-records.
        /// </summary>
        public class HeaderEnumerable<TElement>
        {
            #region Constructor

            public HeaderEnumerable(TElement header, IEnumerable<TElement> elements)
            {
                Header = header;
                Elements = elements;
            }
            #endregion

            #region Properties
            public TElement Header
            {
                get;
            }

            public IEnumerable<TElement> Elements
            {
                get;
            }
            #endregion
        }

        public class HeaderValue<TSource, TAccumulate>
        {
            #region Constructor

            public HeaderValue(TSource header, TAccumulate value)
            {
                Header = header;
                Value = value;
            }

            /// <summary>
            /// One cell of an export: its key as the value, the data written in it and the record
            /// it comes from as the header.
            /// </summary>
            public HeaderValue(TAccumulate value, object data, TSource header) : this(header, value)
            {
                Data = data;
            }
            #endregion

            #region Properties
            public TSource Header
            {
                get;
            }

            public TAccumulate Value
            {
                get;
            }

            /// <summary>
            /// Data of a cell built with its key; null otherwise.
            /// </summary>
            public object Data
            {
                get;
            }
            #endregion
        }

        /// <summary>
        /// Fixed page of an entity produced by GroupEntity.SplitRecordsOnGroupRecord:
        /// IsEntityUsePreview is false on the first page and true on later ones, and
        /// CollectionEntity is null when there were no records at all.
        /// </summary>
        public class GroupEntity_Materialized<TypeRecord, TypeSubRecord>
        {
            #region Constructor

            public GroupEntity_Materialized(TypeRecord headerEntity, bool isEntityUsePreview,
                List<GroupRecord_Materialized<TypeRecord, TypeSubRecord>> collectionEntity)
            {
                HeaderEntity = headerEntity;
                IsEntityUsePreview = isEntityUsePreview;
                CollectionEntity = collectionEntity;
            }
            #endregion

            #region Properties
            public TypeRecord HeaderEntity
            {
                get;
            }
            public bool IsEntityUsePreview
            {
                get;
            }

            public List<GroupRecord_Materialized<TypeRecord, TypeSubRecord>> CollectionEntity
            {
                get;
            }
            #endregion
        }
        /// <summary>
        /// Snapshot of one segment of a record, with its sub-records copied into a List so a page's
        /// size can be counted; IsRecordUsePreview is true when the segment continues a record
        /// begun in an earlier segment.
        /// </summary>
        public class GroupRecord_Materialized<TypeRecord, TypeSubRecord>
        {
            #region Constructor

            public GroupRecord_Materialized(TypeRecord recordOwner, bool isRecordUsePreview,
                List<TypeSubRecord> collectionRecord)
            {
                RecordOwner = recordOwner;
                IsRecordUsePreview = isRecordUsePreview;
                CollectionRecord = collectionRecord;
            }
            #endregion

            #region Properties
            public TypeRecord RecordOwner
            {
                get;
            }
            public bool IsRecordUsePreview
            {
                get;
            }

            public List<TypeSubRecord> CollectionRecord
            {
                get;
            }
            #endregion
        }

        /// <summary>
        /// Lazy header-plus-records group, the input to pagination; both properties are settable,
        /// so the split works on whatever CollectionEntity holds when enumeration of the result
        /// begins.
        /// </summary>
        public class GroupEntity<TypeRecord, TypeSubRecord>
        {
            #region Constructor

            public GroupEntity(TypeRecord headerEntity,
                IEnumerable<GroupRecord<TypeRecord, TypeSubRecord>> collectionEntity)
            {
                HeaderEntity = headerEntity;
                CollectionEntity = collectionEntity;
            }

            /// <summary>
            /// One group per header, each of its elements an owner without sub-records.
            /// </summary>
            public GroupEntity(HeaderEnumerable<TypeRecord> headerEnumerable)
                : this(headerEnumerable.Header, headerEnumerable.Elements.Select(element => new GroupRecord<TypeRecord, TypeSubRecord>(element, null)))
            {
            }
            #endregion

            #region Properties
            public TypeRecord HeaderEntity
            {
                get;
                set;
            }

            public IEnumerable<GroupRecord<TypeRecord, TypeSubRecord>> CollectionEntity
            {
                get;
                set;
            }
            #endregion

            #region Methods Public

            /// <summary>
            /// Pages the records so each page holds at most maxAvailableSpaceForGroupEntity rows,
            /// counting one row for each owner and one for each sub-record. As an iterator, nothing
            /// runs, including the argument check in GroupRecord, until the result is enumerated.
            /// </summary>
            public IEnumerable<GroupEntity_Materialized<TypeRecord, TypeSubRecord>> SplitRecordsOnGroupRecord(
                int maxAvailableSpaceForGroupEntity, int maxAvailableSpaceForGroupRecord)
            {
                const bool isPassEnvironment = true;
                var countInstances = 0;
                var isPassFirst = false;
                var enumeratorAux = new List<GroupRecord_Materialized<TypeRecord, TypeSubRecord>>();
                // Each record is first cut into segments by GroupRecord.SplitRecordsOnGroupRecord;
                // a null CollectionEntity leaves the enumerator null and falls to the empty case
                // below.
                var enumeratorSplitGroupRecord =
                    CollectionEntity?.SelectMany(groupRecord =>
                            groupRecord.SplitRecordsOnGroupRecord(maxAvailableSpaceForGroupRecord))
                        .GetEnumerator();

                if (enumeratorSplitGroupRecord?.MoveNext() == true)
                {
                    do
                    {
                        var recordOwner = enumeratorSplitGroupRecord.Current.RecordOwner;
                        var isRecordUsePreview = enumeratorSplitGroupRecord.Current.IsRecordUsePreview;
                        // A segment with null sub-records becomes an empty list, so it still costs
                        // one row for its owner.
                        var collectionRecord =
                            enumeratorSplitGroupRecord.Current.CollectionRecord?.ToList() ?? new List<TypeSubRecord>();
                        var groupRecordMaterialized =
                            new GroupRecord_Materialized<TypeRecord, TypeSubRecord>(recordOwner, isRecordUsePreview,
                                collectionRecord);

                        // A segment joins the current page when the page is empty, so one
                        // oversized segment still gets a page of its own, or when its owner row
                        // plus its sub-records still fit. With capacity 5 and segments of 2, 1 and
                        // 3 sub-records: the first makes 3, the second gives 3+1+1=5 and fits, the
                        // third gives 5+1+3=9 and does not, so a page with the first two is
                        // yielded and the third starts a new page counting 4.
                        if (enumeratorAux.Count == 0 ||
                            countInstances + 1 + groupRecordMaterialized.CollectionRecord.Count <=
                            maxAvailableSpaceForGroupEntity)
                        {
                            enumeratorAux.Add(groupRecordMaterialized);
                            countInstances++;
                            countInstances += groupRecordMaterialized.CollectionRecord.Count;
                        }
                        else
                        {
                            yield return new GroupEntity_Materialized<TypeRecord, TypeSubRecord>(HeaderEntity,
                                isPassFirst, enumeratorAux);
                            // Every page after the first is flagged as a continuation.
                            isPassFirst |= isPassEnvironment;
                            countInstances = 0;
                            enumeratorAux = new List<GroupRecord_Materialized<TypeRecord, TypeSubRecord>>
                                { groupRecordMaterialized };
                            countInstances++;
                            countInstances += groupRecordMaterialized.CollectionRecord.Count;
                        }
                    } while (enumeratorSplitGroupRecord.MoveNext());
                    // Emits the last, partly filled page; in the example above, the page holding
                    // the third segment, flagged true.
                    if (enumeratorAux.Count > 0) yield return new GroupEntity_Materialized<TypeRecord, TypeSubRecord>(HeaderEntity, isPassFirst, enumeratorAux);
                }
                else
                {
                    // No segments at all still yields one page carrying the header, flag false and
                    // a null record list, so the header is never dropped.
                    yield return new GroupEntity_Materialized<TypeRecord, TypeSubRecord>(HeaderEntity, false, null);
                }
            }
            #endregion
        }

        /// <summary>
        /// Lazy owner record with its sub-records; IsRecordUsePreview can only be set from inside
        /// the class, which SplitRecordsOnGroupRecord does for each piece it yields.
        /// </summary>
        public class GroupRecord<TypeRecord, TypeSubRecord>
        {
            #region Constructor

            public GroupRecord(TypeRecord recordOwner, IEnumerable<TypeSubRecord> collectionRecord)
            {
                RecordOwner = recordOwner;
                CollectionRecord = collectionRecord;
            }
            #endregion

            #region Methods Public

            /// <summary>
            /// Cuts the sub-records into pieces and always yields at least one record. Because this
            /// is an iterator, the ArgumentOutOfRangeException for a capacity below 2 is thrown on
            /// the first MoveNext, not at the call.
            /// </summary>
            public IEnumerable<GroupRecord<TypeRecord, TypeSubRecord>> SplitRecordsOnGroupRecord(
                int maxAvailableSpaceForGroupRecord)
            {

                // 1: para encabezado,  1: para no desbordar, los demás son de la data
                const int spaceToOutbreak = 2;

                if (maxAvailableSpaceForGroupRecord < spaceToOutbreak)
                {
                    throw new ArgumentOutOfRangeException(nameof(maxAvailableSpaceForGroupRecord),
                        $"El argumento no puede ser menor a {spaceToOutbreak}");

                }

                const bool isPassEnvironment = true;

                // SplitInSegments is passed one less than the capacity, keeping one slot for the
                // owner row as the constant's note gives; a capacity of 4 passes 3.
                var enumeratorSplitSegments = CollectionRecord
                    ?.SplitInSegments(maxAvailableSpaceForGroupRecord - 1).GetEnumerator();
                if (enumeratorSplitSegments?.MoveNext() == true)
                {
                    // The first segment is not a continuation; each later one is.
                    yield return new GroupRecord<TypeRecord, TypeSubRecord>
                        (RecordOwner, enumeratorSplitSegments.Current) { IsRecordUsePreview = false };

                    while (enumeratorSplitSegments.MoveNext())
                    {
                        yield return new GroupRecord<TypeRecord, TypeSubRecord>
                            (RecordOwner, enumeratorSplitSegments.Current) { IsRecordUsePreview = isPassEnvironment };
                    }
                }
                else
                {
                    // With null sub-records, or no segment from SplitInSegments, the owner is
                    // still yielded once with a null collection.
                    yield return new GroupRecord<TypeRecord, TypeSubRecord>(RecordOwner, null)
                    { IsRecordUsePreview = false };
                }
            }
            #endregion

            #region Properties

            public TypeRecord RecordOwner
            {
                get;
                set;
            }
            public bool IsRecordUsePreview
            {
                get;
                private set;
            } = false;

            public IEnumerable<TypeSubRecord> CollectionRecord
            {
                get;
                set;
            }
            #endregion
        }

        /// <summary>
        /// Pair of integer bounds stored as given; the constructor does not check that Left is at
        /// most Right.
        /// </summary>
        public class RangeConsecutiveNumber
        {
            #region Constructor

            public RangeConsecutiveNumber(int left, int right)
            {
                Left = left;
                Right = right;
            }
            #endregion
            #region Properties
            public int Left
            {
                get;
            }
            public int Right
            {
                get;
            }
            #endregion
        }
    }
}
