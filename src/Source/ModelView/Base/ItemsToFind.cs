/// <summary>
/// Every object a find game asks for. The finders cast random ints to it, so the values run from 0 with no gaps;
/// a value's name in lower case is part of its objects' and logos' names.
/// </summary>
public enum ItemsToFind
{
    FOREST_ARMILLARIA,
    FOREST_BADIUS,
    FOREST_BLACKBERRY,
    FOREST_BLUEBERRIES,
    FOREST_BOLETUS,
    FOREST_CHAMAEMORUS,
    FOREST_CHANTERELLE,
    FOREST_CIBARIUS,
    FOREST_CRATAEGUS,
    FOREST_DUBOVIK,
    FOREST_EDULIS,
    FOREST_GYROPORUS,
    FOREST_HIPPOPHAE,
    FOREST_LYCOPERDON,
    FOREST_PLEUROTUS,
    FOREST_RASPBERRY,
    FOREST_RIBES,
    FOREST_RUBUS,
    BEACH_BALL,
    BEACH_BUCKET,
    BEACH_CIRCLE,
    BEACH_HAT,
    BEACH_SHELL,
    BEACH_SHIP,
    BEACH_SHOVEL,
    FAIR_HIPPOBAR,
    FAIR_HIPPOCHOCOLATE,
    FAIR_HIPPOSURPRISE,
    FAIR_HIPPYCAKE,
    FAIR_LEMONSODA,
    FAIR_LOLLIPOP,
    FAIR_MOJITOSODA,
    CIRCUS_PACKAGE
}
