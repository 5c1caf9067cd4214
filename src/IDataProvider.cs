/*
 * Supplies a list of InfoEntryContent entries on request.
 */
using System.Collections.Generic;

public interface IDataProvider
{
    List<InfoEntryContent> GetDatas();
}
