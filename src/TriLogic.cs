/// A three-way condition: either, yes or no.
public enum TriLogic { Any, Yes, No }
