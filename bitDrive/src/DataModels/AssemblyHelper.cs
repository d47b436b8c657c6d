using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

namespace DataModels
{
    /// <summary>
    /// Reads the standard assembly-level attributes. The text getters return an empty string when
    /// the attribute is absent, so callers can show the result without a null check.
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// Возвращает аттрибут, описывающий параметры запускаемoй сборки.
        /// Аттрибуты возвращаются из класса, определенного в AssemblyInfo.cs.
        /// </summary>
        /// <typeparam name="T">Тип запрашиваемой информации.</typeparam>
        /// <param name="assembly">Запускаемая сборка.</param>
        /// <returns>Экземпляр аттрибута, инкапсулирующий запрашиваемую информацию.</returns> 
        public static T GetAssemblyAttribute<T>(Assembly assembly) where T : System.Attribute
        {
            // Returns null when the assembly carries no attribute of type T.
            object[] attributes = assembly.GetCustomAttributes(typeof(T), true);
            if (attributes == null || attributes.Length == 0)
                return null;

            // If several attributes of type T are present, only the first one returned is used.
            return (T)attributes[0];
        }

        #region Assembly Attribute Accessors
        /// <summary>
        /// Выводит заголовок данной версии продукта.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается заголовок.</param>
        /// <returns>Заголовок данной версии продукта.</returns>
        public static string GetTitle(Assembly assembly)
        {
            // Title from AssemblyTitleAttribute, or an empty string.
            AssemblyTitleAttribute titleAttribute = GetAssemblyAttribute<AssemblyTitleAttribute>(assembly);
            if (titleAttribute != null)
                return titleAttribute.Title;

            return "";
        }

        /// <summary>
        /// Выводит описание данной версии продукта.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается описание.</param>
        /// <returns>Описание данной версии продукта.</returns>
        public static string GetDescription(Assembly assembly)
        {
            // Description from AssemblyDescriptionAttribute, or an empty string.
            AssemblyDescriptionAttribute descriptionAttribute = GetAssemblyAttribute<AssemblyDescriptionAttribute>(assembly);
            if (descriptionAttribute != null)
                return descriptionAttribute.Description;

            return "";
        }

        /// <summary>
        /// Выводит название компании.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается название компании.</param>
        /// <returns>Название компании.</returns>
        public static string GetCompany(Assembly assembly)
        {
            // Company from AssemblyCompanyAttribute, or an empty string.
            AssemblyCompanyAttribute companyAttribute = GetAssemblyAttribute<AssemblyCompanyAttribute>(assembly);
            if (companyAttribute != null)
                return companyAttribute.Company;

            return "";
        }

        /// <summary>
        /// Выводит имя продукта.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается имя продукта.</param>
        /// <returns>Имя продукта.</returns>
        public static string GetProduct(Assembly assembly)
        {
            // Product from AssemblyProductAttribute, or an empty string.
            AssemblyProductAttribute productAttribute = GetAssemblyAttribute<AssemblyProductAttribute>(assembly);
            if (productAttribute != null)
                return productAttribute.Product;

            return "";
        }

        /// <summary>
        /// Выводит уведомление об авторских правах.
        /// </summary>
        ///<param name="assembly">Сборка, для которой запрашивается уведомление об авторских правах.</param>
        /// <returns>Уведомление об авторских правах.</returns>
        public static string GetCopyright(Assembly assembly)
        {
            AssemblyCopyrightAttribute copyrightAttribute = GetAssemblyAttribute<AssemblyCopyrightAttribute>(assembly);
            if (copyrightAttribute != null)
                return copyrightAttribute.Copyright;

            return "";
        }

        /// <summary>
        /// Выводит уведомление о торговых марках.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается уведомление о торговых марках.</param>
        /// <returns>Уведомление о торговых марках.</returns>
        public static string GetTrademark(Assembly assembly)
        {
            AssemblyTrademarkAttribute trademarkAttribute = GetAssemblyAttribute<AssemblyTrademarkAttribute>(assembly);
            if (trademarkAttribute != null)
                return trademarkAttribute.Trademark;

            return "";
        }

        /// <summary>
        /// Выводит номер версии.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается номер версии.</param>
        /// <returns>Номер версии.</returns>
        public static string GetAssemblyVersion(Assembly assembly)
        {
            // Unlike the other getters, this reads AssemblyName.Version with no attribute lookup
            // and returns it in four-part form. It can differ from the file version below.
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Выводит версию файла сборки.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается версия файла.</param>
        /// <returns>Версия файла сборки.</returns>
        public static string GetFileVersion(Assembly assembly)
        {
            // File version from AssemblyFileVersionAttribute, returned as the text written in the
            // attribute, without parsing.
            AssemblyFileVersionAttribute fileVersionAttribute = GetAssemblyAttribute<AssemblyFileVersionAttribute>(assembly);
            if (fileVersionAttribute != null)
                return fileVersionAttribute.Version;

            return "";
        }

        /// <summary>
        /// Выводит глобально уникальный идентификатор.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается глобальный уникальный идентификатор.</param>
        /// <returns>Глобально уникальный идентификатор.</returns>
        public static string GetGuid(Assembly assembly)
        {
            // The GUID is returned exactly as written in the attribute, without parsing or
            // reformatting.
            GuidAttribute guidAttribute = GetAssemblyAttribute<GuidAttribute>(assembly);
            if (guidAttribute != null)
                return guidAttribute.Value;

            return "";
        }

        /// <summary>
        /// Получает нейтральный язык ресурсов.
        /// </summary>
        /// <param name="assembly">Сборка, для которой запрашивается нейтральный язык ресурсов.</param>
        /// <returns>Имя культуры нейтральных ресурсов.</returns>
        public static string GetNeutralLanguage(Assembly assembly)
        {
            // Returns the culture name string held by the attribute.
            NeutralResourcesLanguageAttribute neutralResLangAttribute = GetAssemblyAttribute<NeutralResourcesLanguageAttribute>(assembly);
            if (neutralResLangAttribute != null)
                return neutralResLangAttribute.CultureName;

            return "";
        }

        /// <summary>
        /// Получение данных о COM видимости.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static bool? GetIsComVisible(Assembly assembly)
        {
            // Returns null rather than false when the attribute is absent, so callers can tell
            // "not declared" from an explicit false.
            ComVisibleAttribute comVisibleAttribute = GetAssemblyAttribute<ComVisibleAttribute>(assembly);
            if (comVisibleAttribute != null)
                return comVisibleAttribute.Value;

            return null;
        }
        #endregion
    }
}
