// Stand-in project placeholder; removed once the stand-in holds its first type.
