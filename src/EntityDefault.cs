/*
 * Entity type adding no behaviour to EntityBase.
 */
using Mimenia.SDK.Entities;

public class EntityDefault : EntityBase
{
}
