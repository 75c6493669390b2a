/*
 * Declares a three-way checksum result that includes None, and a list of document kinds whose
 * default value is Unknown.
 */
using System;
using Contracts;
using Converter.ExcelConvert;

namespace Converter
{
    public enum CheckSumValidEnum { Valid, Invalid, None }

    public enum DocTypeEnum
    {
        Unknown,
        Template,
        Report,
        Request,
        Response,
        Ticket,
        UserInfo,
        ChangeData,
        PermissionOnEmptyRequest,
        PermissionOnEmptyResponse,
        DataPack
    }
}
