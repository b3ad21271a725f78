/*
 * Setting data kinds; the members have no explicit values, so each is numbered by position, and
 * reordering shifts the numbers of later members.
 */
namespace Selrolor.Belvinia.Entities {
    public enum SettingDataType {
        Boolean,
        ByteString,
        DateTime,
        Decimal,
        Enum,
        Float,
        Integer,
        Interval,
        JSON,
        List,
        PositiveInteger,
        NonNegativeInteger,
        NonNegativeFloat,
        NonNegativePercent,
        TypedJSON,
        UnicodeString,
        UUID,
    }
}
