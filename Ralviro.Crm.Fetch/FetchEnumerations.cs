namespace Ralviro.Crm.Fetch
{
	/// <summary>
	/// Aggregate applied to a query: none, or a row count.
	/// </summary>
	public enum FetchAggregate
	{
		None,
		Count,
	}

	/// <summary>
	/// Member order matters only inside this library; the text in the query document comes from
	/// FetchCondition's mapping, not these numeric values.
	/// </summary>
	public enum FetchConditionOperator
	{
		LowerThan,
		GreaterThan,
		LowerEqual,
		GreaterEqual,
		Equal,
		NotEqual,
		Null,
		NotNull,
		In,
		NotIn,
		Between,
		NotBetween,
		Like,
		NotLike,
		Yesterday, 
		Today, 
		Tomorrow, 
		NextSevenDays, 
		LastSevenDays, 
		NextWeek, 
		LastWeek, 
		ThisMonth, 
		LastMonth, 
		NextMonth, 
		On, 
		OnOrBefore, 
		OnOrAfter,
		ThisYear, 
		LastYear, 
		NextYear, 
		EqualUserId, 
		NotEqualUserId, 
		EqualBusinessId, 
		NotEqualBusinessId, 
		LastXHours, 
		NextXHours, 
		LastXDays, 
		NextXDays, 
		LastXWeeks, 
		NextXWeeks, 
		LastXMonths, 
		NextXMonths, 
		LastXYears, 
		NextXYears
	}

	/// <summary>
	/// How the conditions in one filter combine: all must hold, or any one. And is the default
	/// and is written without a type attribute.
	/// </summary>
	public enum FetchFilterType
	{
		And,
		Or
	}

	public enum FetchLinkType
	{
		Default,
		Natural,
		Inner,
		Outer
	}
}
