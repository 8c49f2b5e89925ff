using System;

namespace ModelStudio.Graphics3D
{
    public class CSShapeInfo
    {
        public string CachedFileId = string.Empty;

        public int nGraphicsId;
        public int nObjectId;
        public int nMeshId;

        public CSVectorD3 ptPosition;
        public CSVectorD3 xAxis;
        public CSVectorD3 yAxis;
        public CSVectorD3 zAxis;

        public CSExtents extents;

        public int? Color; // Цвет вида ByAci из Solid3DColor
        public int? ColorBlock; // Цвет вида ByBlock из Solid3DColor

        public int? ColorLayer; // Цвет вида ByLayer
        public DateTime modifiedDate; //дата время изменения графики

        /// <summary> Создание таблицы для одного объекта </summary>
        public CSShapeInfo()
        {


            // инициализируем единичную матрицу трансформации
            xAxis.x = 1; xAxis.y = 0; xAxis.z = 0;
            yAxis.x = 0; yAxis.y = 1; yAxis.z = 0;
            zAxis.x = 0; zAxis.y = 0; zAxis.z = 1;
        }

        /// <summary> Формирует матрицу координат на основе начала и векторов осей </summary>
        /// <returns> матрица выравнивания графического объекта </returns>
        public CSMatrixD GetCoordSystem()
        {
            return CSMatrixD.CreateCoordSystem(ptPosition, xAxis, yAxis, zAxis);
        }

        public override string ToString()
        {
            return string.Format("{{idGraphics={0}, extents={1}}}", nGraphicsId, extents);
        }
    }
}
