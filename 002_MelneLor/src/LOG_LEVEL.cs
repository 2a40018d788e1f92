namespace MelneLor
{
	enum LOG_LEVEL
	{
		LL_SERIOUS_ERROR = 1,
		LL_SUB_FUNC = 2,
		LL_NORMAL_LOG = 3,
		LL_TRACE_LOG = 4,
	}
}
