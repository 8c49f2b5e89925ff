/*
 * Looks up object categories, file categories and object relation types through CurrentDbContext.
 * Each lookup catches any exception, passes it to ReportError and returns a fallback value instead
 * of throwing. The relation type lookups first check IsConnected and return null when there is no
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using LightweightDataAccess;

namespace CADLibKernel
{
  #region CADLibraryBase Члены IObjectTreeQuery

  public partial class CADLibraryBase : IObjectTreeQuery
  {
    #region IObjectTreeQuery

    #region Категории объектов

    /// <summary>
    /// Получить категорию по имени
    /// </summary>
    /// <param name="strName">Имя</param>
    /// <returns>Категория</returns>
    public CLibCategoryInfo GetObjectCategory( string strName )
    {
      try
      {
        // Name is matched exactly here, unlike the case-insensitive lookups below. Returns null
        // both when no row matches and after an error.
        return CurrentDbContext.QuerySingleOrDefault<CLibCategoryInfo>(
          db => db.ObjectCategories.Where( Name: strName ),
          row => new CLibCategoryInfo( row ) );
      }
      catch ( Exception exc_ )
      {
        ReportError( exc_ );

        return null;
      }
    }


    /// <summary>
    /// Получить ID категории объекта
    /// </summary>
    /// <param name="strName">Имя категории</param>
    /// <returns>ID категории</returns>
    public int GetObjectCategoryId( string strName )
    {
      try
      {
        // The query is typed as int? so that a missing category becomes 0 through
        // GetValueOrDefault. Callers therefore get 0 for an unknown name and -1 for an error.
        return CurrentDbContext.QuerySingleOrDefault<int?>(
          db => db.ObjectCategories.Where( Name: Case.Insensitive( strName ) ),
          row => (int?)row.idObjectCategory ).GetValueOrDefault();
      }
      catch ( Exception exc_ )
      {
        ReportError( exc_ );

        return -1;
      }
    }


    /// <summary>
    /// Получить наименование категории объекта
    /// </summary>
    /// <param name="strName">Имя категории</param>
    /// <returns>Наименование категории</returns>
    public string GetObjectCategoryCaption( string strName )
    {
      try
      {
        // The ?? turns a missing row or a null Caption into an empty string, the same value
        // returned after an error.
        return CurrentDbContext.QuerySingleOrDefault<string>(
          db => db.ObjectCategories.Where( Name: Case.Insensitive( strName ) ),
          row => (string)row.Caption ) ?? "";
      }
      catch ( Exception exc_ )
      {
        ReportError( exc_ );

        return "";
      }
    }


    /// <summary>
    /// Получить ID категории файла
    /// </summary>
    /// <param name="strName">Системное имя категории</param>
    /// <returns>ID категории</returns>
    public int GetFileCategoryId( string strName )
    {
      try
      {
        // неверный параметр
        if ( String.IsNullOrWhiteSpace( strName ) )
        {
          // вернем категорию по умолчанию
          return 0;
        }
        
        // Matches on SysName, not Name. An unknown name also yields 0, the same value as a blank
        // name, while -1 still signals an error.
        return CurrentDbContext.QuerySingleOrDefault<int?>( 
          db => db.FileCategories.Where( SysName: Case.Insensitive( strName ) ),
          row => (int?)row.idFileCategory ) 
          .GetValueOrDefault();
      }
      catch ( Exception exc_ )
      {
        ReportError( exc_ );

        return -1;
      }
    }


    #endregion

    #region Связи объектов

    /// <summary>
    /// Получить список типов связей объектов
    /// </summary>
    /// <returns>Список типов связей</returns>
    public List<ObjectRelationType> GetObjectRelationTypes()
    {
      // Without a connection the result is null, which is the same value returned after a query
      // error.
      if ( !IsConnected )
      {
        return null;
      }


      try
      {
        // Each row becomes an ObjectRelationType, and the rows are gathered into a new list.
        return CurrentDbContext.QuerySet<ObjectRelationType, List<ObjectRelationType>>(
          db => db.ObjectsRelationTypes,
          row => new ObjectRelationType( row ),
          rows => rows.ToList() );
      }
      catch ( Exception exc_ )
      {
        ReportError( exc_ );
      }

      return null;
    }


    /// <summary>
    /// Получить тип связи объектов по id
    /// </summary>
    /// <param name="nRelTypeId">ID типа связей объектов</param>
    public ObjectRelationType GetObjectRelationTypeById( int nRelTypeId )
    {
      if ( !IsConnected )
      {
        return null;
      }

      // This check sits outside the try, so for an id of 0 or less the exception reaches the
      // caller instead of ReportError.
      if ( nRelTypeId <= 0 )
      {
        throw new Exception( "Необходимо указать Id объекта связи" );
      }

      try
      {
        // Returns null when no relation type has this id.
        return CurrentDbContext.QuerySingleOrDefault<ObjectRelationType>(
          db => db.ObjectsRelationTypes.Where( idRelationType: nRelTypeId ),
          row => new ObjectRelationType( row ) );
      }
      catch ( Exception exc_ )
      {
        ReportError( exc_ );
      }

      return null;
    }


    #endregion

    #endregion
  }

  #endregion
}
