/*
 * Declares the late-bound COM interface for file signing: setup calls take SQL Server connection
 * details and an SSL password, SignFile takes a file name and returns a string, and the Campos
 * Carimbo region holds read-write string, integer and boolean properties plus Arquivo.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVel
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    [Guid("FA20836B-1012-47D7-B04C-3DEC8C4A46E4")]
    public interface ISign
    {
        #region EVs Version

        /// <summary>
        /// ActDB takes the four connection values, then the table, blob-field, password-field,
        /// reason and location names prefixed old_pfx, then vb6_sslpwd, and reports success as a
        /// boolean.
        /// </summary>
        [DispId(2)]
        bool ActDB(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd,
                                     string old_pfxtable, string old_pfxblobfield, string old_pfxpwdfield,
                                     string old_pfxreason, string old_pfxlocation, string vb6_sslpwd);

        [DispId(3)]
        bool Configura();

        [DispId(4)]
        void Init(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd, string SSLpwd);


        [DispId(6)]
        string SignFile(string FileToSign);


        #endregion

        #region Campos Carimbo
        /// <summary>
        /// The get and set of each property share the property's one DispId, so late-bound callers
        /// read and write it under the same number.
        /// </summary>
        [DispId(7)]
        string AppID { get; set; }

        [DispId(8)]
        string OpcaoID { get; set; }
        
        [DispId(9)]
        string EmailsDest { get; set; }

        [DispId(10)]
        string NumDocAT { get; set; }

        [DispId(11)]
        string Utilizador { get; set; }

        [DispId(12)]
        string Entidade_Cod { get; set; }

        [DispId(13)]
        string Entidade_Desc { get; set; }

        [DispId(14)]
        string Entidade_Tipo { get; set; }

        [DispId(15)]
        string DescricaoGeral { get; set; }

        [DispId(16)]
        string Doc_Tipo { get; set; }

        [DispId(17)]
        string Doc_Numero { get; set; }

        [DispId(18)]
        string Doc_Data { get; set; }

        [DispId(19)]
        void Arquivo();
        
        /// <summary>
        /// Carimbo_Manual is a flag beside the integer X, Y and page values; the interface sets no
        /// range on those integers.
        /// </summary>
        [DispId(20)]
        bool Carimbo_Manual { get; set; }
        
        [DispId(21)]
        int Carimbo_Manual_X { get; set; }

        [DispId(22)]
        int Carimbo_Manual_Y { get; set; }

        [DispId(23)]
        int Carimbo_Manual_Pagina { get; set; }

        [DispId(24)]
        int Carimbo_Numero { get; set; }

        #endregion
    }
}
